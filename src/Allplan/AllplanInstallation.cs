/*
 * An Allplan installation as the settings describe it: its version, program, program data and
 * net folders, and its net manager.
 */
using System.Diagnostics;

namespace GalmeFen.Installer.Allplan;

public class AllplanInstallation
{
    public Version Version { get; set; } = new();
    public string ProgramPath { get; set; } = string.Empty;
    public string ProgramDataPath { get; set; } = string.Empty;
    public string NetPath { get; set; } = string.Empty;
    public AllplanNetManager NetManager { get; set; } = new();

    public bool IsRunning() => Process.GetProcessesByName("Allplan").Length > 0;
}
