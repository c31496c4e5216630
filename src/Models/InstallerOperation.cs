/*
 * One download, removal or install of a component version, with its progress.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalmeFen.Installer.Models;

public partial class InstallerOperation : ObservableObject
{
    [ObservableProperty] private InstallerOperationState _state;

    public required InstallerProduct Product { get; init; }
    public required InstallerComponent Component { get; init; }
    public required InstallerComponentVersion Version { get; init; }
    public required InstallerAction Action { get; init; }

    public string TargetName => $"{Product.ProductName} – {Component.Name} {Version}";
}
