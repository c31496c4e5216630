/*
 * A product of the licensed catalogue for one Allplan version, with its components.
 */
namespace GalmeFen.Installer.Models;

public class InstallerProduct
{
    public int AllplanVersion { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public List<InstallerComponent> Components { get; set; } = [];
}
