/*
 * Keys of the values that the wizard pages and the installer service share through the memory cache.
 */
namespace GalmeFen.Installer.Models;

public enum CacheItems
{
    LicenseKey,
    Products,
    OrphanedProducts,
    IsDownloadModeEnabled,
}
