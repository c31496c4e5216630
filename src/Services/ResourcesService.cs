/*
 * Hands out the documents embedded in the program, the licence agreement among them.
 */
namespace GalmeFen.Installer.Services;

public class ResourcesService : IResourcesService
{
    public Stream GetLicense()
        => typeof(ResourcesService).Assembly.GetManifestResourceStream("GalmeFen.Installer.Resources.License.pdf")
            ?? throw new InvalidOperationException("Lizenzvereinbarung wurde nicht gefunden");
}
