/*
 * Lists configured Allplan installations and finds one by major version.
 */
namespace GalmeFen.Installer.Allplan;

public interface IAllplanService
{
    List<AllplanInstallation> GetInstallations();
    AllplanInstallation? GetInstallation(int major);
}
