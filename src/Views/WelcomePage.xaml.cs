/*
 * Hosts the welcome step, binding its view to the injected welcome view model.
 */
using GalmeFen.Installer.ViewModels;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.Views;

public partial class WelcomePage : WizardPage
{
	public WelcomePage(WelcomeViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}
}
