/*
 * A component as the selection page shows it: its catalogue versions, the installed and the offered
 * version, and the one action the user chose for it (skip at first).
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalmeFen.Installer.Models;

public partial class InstallerComponent : ObservableObject
{
    public string Name { get; set; } = string.Empty;
    public List<InstallerComponentVersion> Versions { get; set; } = [];
    public InstallerComponentVersion? InstalledVersion { get; set; }
    public InstallerComponentVersion? NewVersion { get; set; }
    public bool IsOrphaned { get; set; }

    public InstallerComponentVersion? EffectiveVersion => NewVersion ?? InstalledVersion;

    [ObservableProperty] private bool _isDownloadOnlyEnabled;
    [ObservableProperty] private bool _shouldSkip = true;
    [ObservableProperty] private bool _shouldInstall;
    [ObservableProperty] private bool _shouldUpdate;
    [ObservableProperty] private bool _shouldRepair;
    [ObservableProperty] private bool _shouldRemove;
    [ObservableProperty] private bool _shouldDownload;

    // Ein Moduswechsel verwirft die gewählte Aktion; der andere Modus bietet sie nicht an.
    partial void OnIsDownloadOnlyEnabledChanged(bool value)
    {
        ShouldSkip = true;
        ShouldInstall = ShouldUpdate = ShouldRepair = ShouldRemove = ShouldDownload = false;
    }
}
