/*
 * Hosts the task list step and binds its view to the injected install view model.
 */
using GalmeFen.Installer.ViewModels;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.Views;

public partial class InstallPage : WizardPage
{
	public InstallPage(InstallViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}
}
