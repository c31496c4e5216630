/*
 * The licence agreement, the licence key check and the product selection, through
 * the page view models over the program's own services.
 */
using GalmeFen.Installer.Models;
using GalmeFen.Installer.Services;
using GalmeFen.Installer.ViewModels;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;

namespace GalmeFen.Installer.Tests;

/// <summary>
/// Each test gets its own TestInstallation, disposed afterwards, and the view models are built over
/// its services and cache. The licence tests check when the page may move on and, for a refused
/// key, that the error shown matches the service's own answer and that nothing reaches the cache.
/// The selection tests put a catalogue in the cache, write installation logs and refresh the view
/// model. They then compare its list, flattened to product/component/installed/new strings, after
/// repeated refreshes and after turning download mode on and off.
/// </summary>
public sealed class WizardPageTests : IDisposable
{
    private readonly TestInstallation _installation = new();

    public void Dispose() => _installation.Dispose();

    [Fact]
    public void LicenseAgreement_ShowsTheDocument_AndMovesOnOnlyWhenAccepted()
    {
        var viewModel = new LicenseAgreementViewModel(new ResourcesService());
        // The stream is read as text and only its leading PDF header is checked.
        Assert.StartsWith("%PDF", new StreamReader(viewModel.License).ReadToEnd());
        // The argument passed is true in every call in this class.
        Assert.False(viewModel.CanMoveCurrentToNextExecute(true));
        viewModel.IsAccepted = true;
        Assert.True(viewModel.CanMoveCurrentToNextExecute(true));
    }

    /// <summary>
    /// Upper and lower case are both accepted, while a key cut short after its fourth group is
    /// rejected.
    /// </summary>
    [Theory]
    [InlineData("3f2504e0-4f89-11d3-9a0c-0305e82c3301", true)]
    [InlineData("3F2504E04F8911D39A0C0305E82C3301", true)]
    [InlineData("3f2504e0-4f89-11d3-9a0c", false)]
    public void LicenseKey_IsAGuidWithOrWithoutDashes(string licenseKey, bool isValid)
        => Assert.Equal(isValid, PreparationViewModel.ValidateLicenseKeyFormat(licenseKey));

    [Fact]
    public async Task Preparation_RefusedKey_ShowsTheServersError_CachesNothing_AndStays()
    {
        using var cache = new MemoryCache(new MemoryCacheOptions());
        // The key starts out as text that is not a GUID, so the format check alone keeps the page
        // from moving on.
        var viewModel = new PreparationViewModel(_installation.LicenseService, cache, NullLogger<PreparationViewModel>.Instance)
        {
            LicenseKey = "kein Schlüssel",
        };
        Assert.False(viewModel.CanMoveCurrentToNextExecute(true));
        viewModel.LicenseKey = "3f7be3eeca9885ebaf5ffe97fc24ea40";
        Assert.True(viewModel.CanMoveCurrentToNextExecute(true));

        // Completion is signalled when IsBusy turns false. TrySetResult is used because the event
        // may be raised more than once, and WaitAsync throws after 30 seconds.
        var checkDone = new TaskCompletionSource();
        viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(viewModel.IsBusy) && !viewModel.IsBusy) checkDone.TrySetResult();
        };
        var movedOn = false;
        // The callback only records whether the view model moved on, and the test expects that it
        // did not.
        viewModel.MoveCurrentToNext(() => movedOn = true);
        await checkDone.Task.WaitAsync(TimeSpan.FromSeconds(30));

        // The service is asked again for the same key so the expected message comes from the
        // service instead of being written into the test.
        var refusal = await _installation.LicenseService.GetProductsAsync(viewModel.LicenseKey);
        Assert.Equal(refusal.Errors[0], viewModel.ErrorMessage);
        Assert.False(movedOn);
        // Both cache entries stay absent, so a later page cannot pick up the refused key or a
        // product list.
        Assert.False(cache.TryGetValue(CacheItems.LicenseKey, out _));
        Assert.False(cache.TryGetValue(CacheItems.Products, out _));
    }

    [Fact]
    public async Task Selection_ListsInstalledNewAndOrphanedComponents_TheSameOnEveryRefresh()
    {
        var viewModel = await SelectionOverCatalogueAsync();
        // The first entry is the Gelände component, known only from its log and marked as not
        // entitled. Bewehrung appears twice: once at installed 1.0.0 and once at the new 1.1.0.
        // Ausbau, built for Allplan 2023, does not appear.
        string[] installation = ["Gelände (nicht berechtigt)/DGM/3.0.0/", "Tragwerk/Bewehrung/1.0.0/", "Tragwerk/Bewehrung//1.1.0"];

        await viewModel.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(installation, Entries(viewModel));
        Assert.True(viewModel.Products[0].Components[0].IsOrphaned);
        // Nothing is selected yet, so the page cannot move on.
        Assert.False(viewModel.CanMoveCurrentToNextExecute(true));

        // A second refresh must rebuild the same list instead of adding entries to it.
        await viewModel.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(installation, Entries(viewModel));
        // Products[1].Components[1] is the new Bewehrung 1.1.0, and choosing it lets the page
        // continue.
        viewModel.Products[1].Components[1].ShouldSkip = false;
        Assert.True(viewModel.CanMoveCurrentToNextExecute(true));
    }

    [Fact]
    public async Task Selection_InDownloadOnlyMode_ListsEveryProductAtItsNewestVersion_AndLeavesThatModeCleanly()
    {
        var viewModel = await SelectionOverCatalogueAsync();
        await viewModel.RefreshCommand.ExecuteAsync(null);
        var installation = Entries(viewModel);

        // The mode is switched through the shared cache, and it takes effect on the next refresh.
        _installation.Cache.Set(CacheItems.IsDownloadModeEnabled, true);
        await viewModel.RefreshCommand.ExecuteAsync(null);
        // In this mode the installed version and the orphaned Gelände entry are left out. Ausbau
        // is listed at 2.0.0 even though Allplan 2023 is absent.
        Assert.Equal(["Tragwerk/Bewehrung//1.1.0", "Ausbau/Treppen//2.0.0"], Entries(viewModel));
        Assert.All(viewModel.Products.SelectMany(p => p.Components), c => Assert.True(c.IsDownloadOnlyEnabled));

        _installation.Cache.Set(CacheItems.IsDownloadModeEnabled, false);
        await viewModel.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(installation, Entries(viewModel));
        Assert.DoesNotContain(viewModel.Products.SelectMany(p => p.Components), c => c.IsDownloadOnlyEnabled);
    }

    /// <summary>
    /// A catalogue with Tragwerk for Allplan 2024, of whose component 1.0.0 is installed and 1.1.0
    /// is new, and Ausbau for the missing Allplan 2023; beside it the log of an installed Gelände
    /// component that the catalogue no longer holds.
    /// </summary>
    private async Task<SelectionViewModel> SelectionOverCatalogueAsync()
    {
        // Each version gets a fresh InstallKey. The log for the installed version reuses that key,
        // and the Gelände log has a key that matches nothing in the catalogue.
        InstallerComponentVersion Version(int major, int minor) => new() { InstallKey = Guid.NewGuid(), VersionMajor = major, VersionMinor = minor };
        var installed = Version(1, 0);
        _installation.Cache.Set(CacheItems.Products, new List<InstallerProduct>
        {
            new() { AllplanVersion = 2024, ProductName = "Tragwerk", Components = [new() { Name = "Bewehrung", Versions = [installed, Version(1, 1)] }] },
            new() { AllplanVersion = 2023, ProductName = "Ausbau", Components = [new() { Name = "Treppen", Versions = [Version(2, 0)] }] },
        });
        // Both logs are written under the Std folder below NetPath, where the refresh finds them.
        var std = Path.Combine(_installation.NetPath, "Std");
        await new InstallationLog { AllplanVersionMajor = 2024, InstallKey = installed.InstallKey, ProductName = "Tragwerk", ComponentName = "Bewehrung", ComponentVersionMajor = 1 }.SaveAsync(std);
        await new InstallationLog { AllplanVersionMajor = 2024, InstallKey = Guid.NewGuid(), ProductName = "Gelände", ComponentName = "DGM", ComponentVersionMajor = 3 }.SaveAsync(std);
        return new SelectionViewModel(_installation.AllplanService, _installation.InstallerService, _installation.Cache, NullLogger<SelectionViewModel>.Instance);
    }

    /// <summary>
    /// A version that is absent leaves its segment empty, as in "Tragwerk/Bewehrung//1.1.0".
    /// </summary>
    private static string[] Entries(SelectionViewModel viewModel)
        => viewModel.Products.SelectMany(p => p.Components.Select(c => $"{p.ProductName}/{c.Name}/{c.InstalledVersion}/{c.NewVersion}")).ToArray();
}
