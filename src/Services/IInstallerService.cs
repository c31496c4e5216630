using GalmeFen.Installer.Allplan;
using GalmeFen.Installer.Models;

namespace GalmeFen.Installer.Services;

public interface IInstallerService
{
    /// <summary>
    /// Folder that keeps the downloaded packages; null keeps them only for the installation.
    /// </summary>
    string? ComponentStoragePath { get; set; }

    Dictionary<Guid, int> GetInstalledComponents(IEnumerable<AllplanInstallation> allplanInstallations);
    List<Guid> GetInstalledComponents(AllplanInstallation allplanInstallation);
    Task<(string LogPath, InstallationLog Log)> GetInstallationLogAsync(Guid installationKey, AllplanInstallation allplanInstallation);
    Task<bool> DoOperationAsync(InstallerOperation operation);
}
