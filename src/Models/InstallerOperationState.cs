/*
 * Progress of an installer operation as the task list shows it.
 */
namespace GalmeFen.Installer.Models;

public enum InstallerOperationState
{
    Queued,
    Active,
    Done,
    Failed,
    Skipped,
}
