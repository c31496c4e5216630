/*
 * Reads the Allplan installations from the settings section Allplan:Installations and keeps those
 * whose program folder exists.
 */
using Microsoft.Extensions.Configuration;

namespace GalmeFen.Installer.Allplan;

public class AllplanService : IAllplanService
{
    private readonly IConfiguration _configuration;

    public AllplanService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public List<AllplanInstallation> GetInstallations()
    {
        var installations = _configuration.GetSection("Allplan:Installations").Get<List<AllplanInstallation>>() ?? [];
        return installations.Where(i => Directory.Exists(i.ProgramPath)).ToList();
    }

    public AllplanInstallation? GetInstallation(int major)
        => GetInstallations().FirstOrDefault(i => i.Version.Major == major);
}
