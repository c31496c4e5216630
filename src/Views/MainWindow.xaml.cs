/*
 * Handles two routed commands for the install wizard: one selects the page whose exact runtime
 * type equals the command parameter and remembers the page it replaced, the other reselects that
 * remembered page.
 */
using GalmeFen.Installer.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.Views;

public partial class MainWindow : RadWindow
{
    /// <summary>
    /// Null until a jump succeeds, so going back does nothing before then; it holds only one page.
    /// </summary>
    private WizardPage _lastPage;

    public MainWindow(MainViewModel viewModel)
    {
        this.InitializeComponent();

        this.DataContext = viewModel;
    }

    private void OnGoToPageCommandExecuted(Object sender, ExecutedRoutedEventArgs e)
    {
        var pageType = e.Parameter as Type;
        // A parameter that is not a Type becomes null and matches no page, leaving the selection
        // unchanged.
        var page = this.InstallWizard.WizardPages.FirstOrDefault(p => p.GetType() == pageType);
        if (page != null)
        {
            _lastPage = this.InstallWizard.SelectedPage;
            this.InstallWizard.SelectedPage = page;
        }
    }

    private void OnGoBackCommandExecuted(Object sender, ExecutedRoutedEventArgs e)
    {
        if (_lastPage != null)
            this.InstallWizard.SelectedPage = _lastPage;
    }
}
