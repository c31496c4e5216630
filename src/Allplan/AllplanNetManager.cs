/*
 * Net manager of an Allplan installation: the host that projects are created for, and whether the
 * net data is checked out to another folder.
 */
namespace GalmeFen.Installer.Allplan;

public class AllplanNetManager
{
    public string Hostname { get; set; } = string.Empty;
    public bool IsCheckedOut { get; set; }
    public string CheckedOutNetPath { get; set; } = string.Empty;
}
