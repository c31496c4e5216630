/*
 * Installation log of a component, kept as <InstallKey>.mmil (JSON) beside the installed files:
 * what the install created, so that it can be removed again, and its licence registration.
 */
using System.Text.Json;

namespace GalmeFen.Installer.Models;

public class InstallationLog
{
    public int AllplanVersionMajor { get; set; }
    public Guid InstallKey { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string ComponentName { get; set; } = string.Empty;
    public int ComponentVersionMajor { get; set; }
    public int ComponentVersionMinor { get; set; }
    public int ComponentVersionPatch { get; set; }
    public DateTime Timestamp { get; set; }
    public List<string> CreatedProjects { get; set; } = [];
    public List<string> CreatedDirectories { get; set; } = [];
    public List<string> CreatedFiles { get; set; } = [];
    public Guid RegistrationKey { get; set; }

    public async Task SaveAsync(string folderPath)
    {
        await using var stream = File.Create(Path.Combine(folderPath, $"{InstallKey:D}.mmil"));
        await JsonSerializer.SerializeAsync(stream, this);
    }

    public static async Task<InstallationLog> LoadAsync(string path)
    {
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<InstallationLog>(stream)
            ?? throw new InvalidDataException($"InstallLog '{path}' ist leer");
    }
}
