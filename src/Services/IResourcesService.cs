namespace GalmeFen.Installer.Services;

public interface IResourcesService
{
    /// <summary>
    /// The licence agreement document (PDF).
    /// </summary>
    Stream GetLicense();
}
