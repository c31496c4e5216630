using GalmeFen.Installer.Models;

namespace GalmeFen.Installer.Services;

public interface ILicenseService
{
    /// <summary>
    /// False when the licence server can't be reached or reports itself unhealthy.
    /// </summary>
    Task<bool> CheckHealth();
    Task<LicenseResponse<List<InstallerProduct>>> GetProductsAsync(string licenseKey);
    Task<LicenseResponse<LicenseRegistration>> RegisterLicenseUsageAsync(string licenseKey, Guid installKey);
    Task<LicenseResponse> UnregisterLicenseUsageAsync(Guid registrationKey);

    /// <summary>
    /// Writes the package to path; throws when the licence server refuses it.
    /// </summary>
    Task DownloadComponentAsync(Guid installKey, string licenseKey, string path);
}
