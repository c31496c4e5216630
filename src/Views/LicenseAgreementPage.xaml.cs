/*
 * Hosts the licence agreement step and binds its view to the injected licence agreement view model.
 */
using GalmeFen.Installer.ViewModels;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.Views;

public partial class LicenseAgreementPage : WizardPage
{
	public LicenseAgreementPage(LicenseAgreementViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}
}
