/*
 * Backs a wizard page where the user picks a folder for component downloads and toggles a
 * download-only mode. The folder path is written straight to the installer service and the mode
 * flag to the shared memory cache. Refresh reads both back, so the page shows state set elsewhere.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using GalmeFen.Installer.Controls;
using GalmeFen.Installer.Models;
using GalmeFen.Installer.Services;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.ViewModels;

public sealed partial class OptionsViewModel : WizardPageViewModelBase
{
    private readonly IInstallerService _installerService;
    private readonly IMemoryCache _cache;
    private readonly ILogger _logger;

    public OptionsViewModel(IInstallerService installerService, IMemoryCache cache, ILogger<OptionsViewModel> logger)
    {
        _installerService = installerService;
        _cache = cache;
        _logger = logger;
    }

    [ObservableProperty]
    private string _heading = "Optionen";

    [ObservableProperty]
    private string? _downloadFolderPath;

    [ObservableProperty]
    private bool _isDownloadOnlyModeEnabled;

    /// <summary>
    /// Every path change is passed on to the service. A null path also forces download-only mode
    /// off, which writes false to the cache.
    /// </summary>
    partial void OnDownloadFolderPathChanged(string? value)
    {
        _installerService.ComponentStoragePath = value;
        if (value is null)
        {
            IsDownloadOnlyModeEnabled = false;
        }
    }

    partial void OnIsDownloadOnlyModeEnabledChanged(bool value)
    {
        _cache.Set(CacheItems.IsDownloadModeEnabled, value);
    }

    [RelayCommand]
    private void Refresh()
    {
        try
        {
            DownloadFolderPath = _installerService.ComponentStoragePath;
            // A missing cache entry counts as false.
            if (!_cache.TryGetValue(CacheItems.IsDownloadModeEnabled, out bool downloadOnlyMode))
                downloadOnlyMode = false;
            IsDownloadOnlyModeEnabled = downloadOnlyMode;
        }
        catch (Exception e)
        {
            // If a read fails, it is only logged, and any properties already assigned keep their
            // new values.
            _logger.LogError(e, "Auslesen der Optionen fehlgeschlagen");
        }
    }

    [RelayCommand]
    private void SelectDownloadFolder(ContentControl? parent)
    {
        // The owner may be null when no parent control is passed.
        var dialog = new RadOpenFolderDialog { Owner = parent };
        dialog.ShowDialog();
        // Cancelling leaves the current path unchanged.
        if (dialog.DialogResult == true)
        {
            DownloadFolderPath = dialog.FileName;
        }
    }

    [RelayCommand]
    private void ClearDownloadFolder()
    {
        DownloadFolderPath = null;
    }
}
