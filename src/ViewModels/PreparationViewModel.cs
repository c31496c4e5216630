/*
 * Licence key step. Next is offered only for a well-formed key; moving on asks the licence server
 * for the key's product catalogue and, when the key is accepted, caches key and catalogue for the
 * following pages. A refused key shows the server's first error and the page stays.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using GalmeFen.Installer.Controls;
using GalmeFen.Installer.Models;
using GalmeFen.Installer.Services;

namespace GalmeFen.Installer.ViewModels;

public sealed partial class PreparationViewModel : WizardPageViewModelBase
{
    private readonly ILicenseService _licenseService;
    private readonly IMemoryCache _cache;
    private readonly ILogger<PreparationViewModel> _logger;

    public PreparationViewModel(ILicenseService licenseService, IMemoryCache cache, ILogger<PreparationViewModel> logger)
    {
        _licenseService = licenseService;
        _cache = cache;
        _logger = logger;
    }

    [ObservableProperty] private string _heading = "Lizenzschlüssel";
    [ObservableProperty] private string? _licenseKey;
    [ObservableProperty] private string? _errorMessage;

    /// <summary>
    /// A licence key is a GUID, written with or without dashes.
    /// </summary>
    public static bool ValidateLicenseKeyFormat(string? licenseKey)
        => Guid.TryParseExact(licenseKey, "D", out _) || Guid.TryParseExact(licenseKey, "N", out _);

    public override bool CanMoveCurrentToNextExecute(bool baseValue)
        => baseValue && !IsBusy && ValidateLicenseKeyFormat(LicenseKey);

    public override async void MoveCurrentToNext(Action baseAction)
    {
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var response = await _licenseService.GetProductsAsync(LicenseKey!);
            if (response.IsSuccess)
            {
                _cache.Set(CacheItems.LicenseKey, LicenseKey);
                _cache.Set(CacheItems.Products, response.Data ?? []);
                baseAction();
            }
            else
            {
                ErrorMessage = response.Errors.FirstOrDefault() ?? "Der Lizenzschlüssel wurde abgelehnt";
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Prüfen des Lizenzschlüssels fehlgeschlagen");
            ErrorMessage = $"Prüfen des Lizenzschlüssels fehlgeschlagen: {e.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }
}
