/*
 * What an installer operation does with a component package.
 */
namespace GalmeFen.Installer.Models;

public enum InstallerAction
{
    Install,
    Remove,
    DownloadOnly,
}
