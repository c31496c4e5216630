/*
 * A copy of the Allplan stand-in (stubs/Allplan) in a temporary folder, set up in the settings as
 * the Allplan 2024 installation, beside a configured 2023 one whose program folder is missing. Over
 * it the program's own services are joined as App joins them: AllplanService, LicenseService
 * against the running licence server stand-in, a MemoryCache and InstallerService. The tests begin
 * behind the licence check: the cache holds a licence key, and packages lie in the download folder.
 */
using System.IO.Compression;
using GalmeFen.Installer.Allplan;
using GalmeFen.Installer.Models;
using GalmeFen.Installer.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace GalmeFen.Installer.Tests;

public sealed class TestInstallation : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public string AllplanPath => Path.Combine(_root, "Allplan");
    public string ProgramDataPath => Path.Combine(AllplanPath, "ProgramData");
    public string NetPath => Path.Combine(AllplanPath, "Net");
    public string DownloadPath => Path.Combine(_root, "Downloads");

    public MemoryCache Cache { get; } = new(new MemoryCacheOptions());
    public AllplanService AllplanService { get; }
    public LicenseService LicenseService { get; }
    public InstallerService InstallerService { get; }

    public TestInstallation()
    {
        var repository = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(repository, "stubs")))
            repository = Path.GetDirectoryName(repository)!;
        var allplanStandIn = Path.Combine(repository, "stubs", "Allplan");
        foreach (var file in Directory.GetFiles(allplanStandIn, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(AllplanPath, Path.GetRelativePath(allplanStandIn, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }

        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Allplan:Installations:0:ProgramPath"] = Path.Combine(AllplanPath, "Prg"),
                ["Allplan:Installations:0:ProgramDataPath"] = ProgramDataPath,
                ["Allplan:Installations:0:NetPath"] = NetPath,
                ["Allplan:Installations:1:Version"] = "2023.0",
                ["Allplan:Installations:1:ProgramPath"] = Path.Combine(_root, "Allplan 2023", "Prg"),
            })
            .Build();
        AllplanService = new AllplanService(configuration);
        LicenseService = new LicenseService(new HttpClient { BaseAddress = new Uri(configuration["LicenseService:BaseAddress"]!) });
        InstallerService = new InstallerService(LicenseService, AllplanService, Cache, NullLogger<InstallerService>.Instance)
        {
            ComponentStoragePath = DownloadPath,
        };
        Cache.Set(CacheItems.LicenseKey, "3f2504e04f8911d39a0c0305e82c3301");
    }

    /// <summary>
    /// Puts a package with these files, and a directory entry for each of their folders, into the
    /// download folder and returns its version.
    /// </summary>
    public InstallerComponentVersion AddPackage(params (string Entry, string Content)[] files)
    {
        var version = new InstallerComponentVersion { InstallKey = Guid.NewGuid(), VersionMajor = 1 };
        var path = Path.Combine(DownloadPath, version.InstallKey.ToString("D"));
        Directory.CreateDirectory(DownloadPath);
        using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            var folders = files.SelectMany(f => f.Entry.Split('/')[..^1].Select((_, i) => string.Join('/', f.Entry.Split('/')[..(i + 1)]) + "/"));
            foreach (var folder in folders.Distinct())
                archive.CreateEntry(folder);
            foreach (var (entry, content) in files)
            {
                using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
                writer.Write(content);
            }
        }
        version.SizeBytes = new FileInfo(path).Length;
        return version;
    }

    public static InstallerOperation Operation(InstallerAction action, InstallerComponentVersion version, int allplanVersion = 2024)
    {
        var component = new InstallerComponent { Name = "Bewehrung", Versions = [version], InstalledVersion = version, NewVersion = version };
        var product = new InstallerProduct { AllplanVersion = allplanVersion, ProductName = "Tragwerk", Components = [component] };
        return new InstallerOperation { Product = product, Component = component, Version = version, Action = action };
    }

    public void Dispose()
    {
        InstallerService.Dispose();
        Cache.Dispose();
        Directory.Delete(_root, recursive: true);
    }
}
