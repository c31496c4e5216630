/*
 * Hosts the wizard's options step and binds its view to the injected options view model.
 */
using System.Windows;
using System.Windows.Controls;
using GalmeFen.Installer.ViewModels;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.Views;

public partial class OptionsPage : WizardPage
{
	public OptionsPage(OptionsViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}
}
