/*
 * Shows the licence key step: it registers a custom token rule for the masked input, binds the
 * view model, and accepts a key pasted from the clipboard.
 */
using System.Windows;
using GalmeFen.Installer.Controls;
using GalmeFen.Installer.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.MaskedInput.Tokens;

namespace GalmeFen.Installer.Views;

public partial class PreparationPage : WizardPage
{
	public PreparationPage(PreparationViewModel viewModel)
	{
		TokenLocator.AddCustomValidationRule(new LicenseKeyToken());
		InitializeComponent();
		DataContext = viewModel;
	}

	private void OnPasteLicenseKeyButtonClick(object sender, RoutedEventArgs e)
	{
		var text = Clipboard.GetText().Trim();

		// Clipboard text that fails the format check is ignored, and dashes are stripped before
		// the value is set.
		if (PreparationViewModel.ValidateLicenseKeyFormat(text))
		{
			LicenseKeyInput.Value = text.Replace("-", string.Empty);
		}
	}
}
