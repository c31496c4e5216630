/*
 * Routed commands of the main window: GoToPage jumps to the wizard page of the type given as the
 * parameter, GoBack returns to the page that jump left.
 */
using System.Windows.Input;

namespace GalmeFen.Installer.Controls;

public static class WizardCommands
{
    public static RoutedUICommand GoToPage { get; } = new("Gehe zu Seite", nameof(GoToPage), typeof(WizardCommands));

    public static RoutedUICommand GoBack { get; } = new("Zurück", nameof(GoBack), typeof(WizardCommands));
}
