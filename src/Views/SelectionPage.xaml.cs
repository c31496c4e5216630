/*
 * Hosts the product selection step and binds its view to the injected selection view model.
 */
using System.Windows;
using GalmeFen.Installer.ViewModels;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.Views;

public partial class SelectionPage : WizardPage
{
	public SelectionPage(SelectionViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}
}
