/*
 * One version of a component: the key of its package, its version number and the package size.
 */
namespace GalmeFen.Installer.Models;

public class InstallerComponentVersion
{
    public Guid InstallKey { get; set; }
    public int VersionMajor { get; set; }
    public int VersionMinor { get; set; }
    public int VersionPatch { get; set; }
    public long SizeBytes { get; set; }

    /// <summary>
    /// True when this version is newer than the other by major, then minor, then patch.
    /// </summary>
    public bool IsUpdateFor(InstallerComponentVersion other)
        => (VersionMajor, VersionMinor, VersionPatch).CompareTo((other.VersionMajor, other.VersionMinor, other.VersionPatch)) > 0;

    public override string ToString() => $"{VersionMajor}.{VersionMinor}.{VersionPatch}";
}
