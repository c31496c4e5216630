/*
 * Welcome page that checks the licensing service and lets the wizard advance only after that check
 * has finished and reported healthy.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using GalmeFen.Installer.Controls;
using GalmeFen.Installer.Services;

namespace GalmeFen.Installer.ViewModels;

public sealed partial class WelcomeViewModel : WizardPageViewModelBase
{
    public WelcomeViewModel(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }
    [ObservableProperty] private string _heading = "Willkommen";
    [ObservableProperty] private bool _isHealthy;
    /// <summary>
    /// Starts true so Next stays disabled until the first check completes.
    /// </summary>
    [ObservableProperty] private bool _isChecking = true;

    private readonly ILicenseService _licenseService;

    public override bool CanMoveCurrentToNextExecute(bool baseValue) 
        => !IsChecking && IsHealthy && baseValue;

    [RelayCommand]
    private async Task Refresh()
    {
        try
        {
            IsChecking = true;
            IsHealthy = await _licenseService.CheckHealth();
            // Makes WPF query CanExecute again so the Next button reflects the new health result.
            CommandManager.InvalidateRequerySuggested();
        }
        finally
        {
            IsChecking = false;
        }
    }
}
