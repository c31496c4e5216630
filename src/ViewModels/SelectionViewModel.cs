/*
 * Builds the list shown on the product selection page from the cached product catalogue, in a mode
 * read from the cache. Refresh fetches either every product with its newest component versions for
 * download, or the products matching installed CAD versions, their installed components and
 * products no longer in the catalogue. It then sorts the result into Products. Both paths change
 * the component objects held in the cache, which the install page reads; each Refresh starts again
 * from the catalogue's own component lists, and installation mode clears the download-only flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using GalmeFen.Installer.Allplan;
using GalmeFen.Installer.Controls;
using GalmeFen.Installer.Models;
using GalmeFen.Installer.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace GalmeFen.Installer.ViewModels;

public sealed partial class SelectionViewModel : WizardPageViewModelBase
{
    private readonly IAllplanService _allplanService;
    private readonly IInstallerService _installerService;
    private readonly IMemoryCache _cache;
    private readonly ILogger _logger;
    private readonly Dictionary<InstallerProduct, List<InstallerComponent>> _catalogueComponents = [];

    public SelectionViewModel(
        IAllplanService allplanService,
        IInstallerService installerService,
        IMemoryCache cache,
        ILogger<SelectionViewModel> logger)
    {
        _allplanService = allplanService;
        _installerService = installerService;
        _cache = cache;
        _logger = logger;
    }

    [ObservableProperty] private string _heading = "Produktauswahl";
    [ObservableProperty] private bool _isDownloadModeEnabled;

    /// <summary>
    /// Besides the base condition, at least one component in any product must have ShouldSkip
    /// false, so with no products Next stays disabled.
    /// </summary>
    public override bool CanMoveCurrentToNextExecute(bool baseValue)
        => base.CanMoveCurrentToNextExecute(baseValue) && Products.SelectMany(p => p.Components)
        .Any(c => !c.ShouldSkip);

    public ObservableCollection<InstallerProduct> Products { get; } = [];

    [RelayCommand]
    private async Task Refresh()
    {
        try
        {
            SetMode();

            foreach (var product in _cache.Get<IEnumerable<InstallerProduct>>(CacheItems.Products) ?? [])
                product.Components = _catalogueComponents.TryGetValue(product, out var components) ? components : _catalogueComponents[product] = product.Components;

            var products = IsDownloadModeEnabled
            ? GetProductsForDownload()
            : await GetProductsForInstallationAsync();

            // The list is cleared only after the new one is built, so if fetching throws, the old
            // list stays and the error is only logged.
            Products.Clear();

            foreach (var product in products.OrderByDescending(p => p.AllplanVersion).ThenBy(p => p.ProductName))
            {
                product.Components = product.Components.OrderBy(c => c.Name).ToList();
                Products.Add(product);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Vorbereiten der Produktauswahl fehlgeschlagen");
        }
    }

    private async Task<List<InstallerProduct>> GetProductsForInstallationAsync()
    {
        var allplanInstallations = _allplanService.GetInstallations();
        // The catalogue must already be cached; a missing entry throws here and Refresh logs it.
        var products = _cache.Get<IEnumerable<InstallerProduct>>(CacheItems.Products)!.ToList();
        // Only products whose AllplanVersion equals some installation's major version are kept,
        // e.g. a product for major 25 is dropped when only 24 is installed.
        var usableProducts = products.Where(p => allplanInstallations.Any(a => a.Version.Major == p.AllplanVersion)).ToList();
        var installedComponents = _installerService.GetInstalledComponents(allplanInstallations);

        foreach (var product in usableProducts)
        {
            var components = product.Components.ToList();
            var ownComponents = new List<InstallerComponent>();

            foreach (var component in components)
            {
                component.IsDownloadOnlyEnabled = false;
                var newestVersion = component.Versions.OrderByDescending(v => v.VersionMajor).ThenByDescending(v => v.VersionMinor).ThenByDescending(v => v.VersionPatch).First();
                // installedComponents maps an InstallKey to the CAD major it is installed in, so a
                // version counts only when that major matches this product.
                var installedVersions = component.Versions.Where(v => installedComponents.TryGetValue(v.InstallKey, out var allplanVersion) && product.AllplanVersion == allplanVersion).ToList();

                foreach (var i in installedVersions)
                    ownComponents.Add(new InstallerComponent{Name = component.Name, Versions = [i], InstalledVersion = i});

                // The catalogue component is offered with NewVersion set when nothing is installed
                // or newestVersion.IsUpdateFor holds for every installed version; e.g. installed
                // 1.2.0 and newest 1.3.0 give two entries, the 1.2.0 one and the 1.3.0 offer.
                if (!installedVersions.Any() || installedVersions.All(v => newestVersion.IsUpdateFor(v)))
                {
                    component.NewVersion = newestVersion;
                    ownComponents.Add(component);
                }
            }

            product.Components = ownComponents;
        }

        // An installed key outside this set is orphaned and is paired with the first installation
        // having its major version.
        var usableComponentIds = usableProducts.SelectMany(p => p.Components.SelectMany(c => c.Versions)).Select(v => v.InstallKey).ToHashSet();
        var orphanedComponents = installedComponents.Where(kvp => !usableComponentIds.Contains(kvp.Key)).Select(kvp => (kvp.Key, allplanInstallations.First(i => i.Version.Major == kvp.Value)));

        var logs = new List<InstallationLog>();

        foreach (var (installKey, installation) in orphanedComponents)
        {
            // The installation log supplies the product, component and version data that the
            // catalogue no longer holds.
            var (_, log) = await _installerService.GetInstallationLogAsync(installKey, installation);
            logs.Add(log);
        }

        // Logs are grouped per product name and CAD major, and each group becomes a not-licensed
        // product whose components are flagged IsOrphaned and carry only an InstalledVersion.
        var orphanedProducts = logs
        .GroupBy(l => (l.ProductName, l.AllplanVersionMajor))
        .Select(g
        => new InstallerProduct
        {
            AllplanVersion = g.Key.AllplanVersionMajor,
            ProductName = g.Key.ProductName + " (nicht berechtigt)",
            Components = g.Select(l => new InstallerComponent
            {
                Name = l.ComponentName,
                IsOrphaned = true,
                InstalledVersion = new InstallerComponentVersion
                {
                    InstallKey = l.InstallKey,
                    VersionMajor = l.ComponentVersionMajor,
                    VersionMinor = l.ComponentVersionMinor,
                    VersionPatch = l.ComponentVersionPatch
                }
            }).ToList()
        })
        .ToList();

        _cache.Set(CacheItems.OrphanedProducts, orphanedProducts);

        return [..usableProducts, ..orphanedProducts];
    }

    private List<InstallerProduct> GetProductsForDownload()
    {
        // Every product is returned whatever is installed, each component set to its newest
        // version by major, minor, then patch.
        var products = _cache.Get<IEnumerable<InstallerProduct>>(CacheItems.Products)!.ToList();
        foreach (var component in products.SelectMany(p => p.Components))
        {
            var newestVersion = component.Versions.OrderByDescending(v => v.VersionMajor).ThenByDescending(v => v.VersionMinor).ThenByDescending(v => v.VersionPatch).First();
            component.NewVersion = newestVersion;
            component.IsDownloadOnlyEnabled = true;
        }

        return products;
    }

    private void SetMode()
    {
       // Without a cache entry, installation mode is used.
       if (_cache.TryGetValue(CacheItems.IsDownloadModeEnabled, out bool isDownloadEnabled))
           IsDownloadModeEnabled = isDownloadEnabled;
       else
           IsDownloadModeEnabled = false;
   }

}
