/*
 * Installing, removing and downloading component packages through InstallerService,
 * the installed components and their logs, the Allplan installations, and the licence server's
 * health check.
 */
using GalmeFen.Installer.Models;
using GalmeFen.Installer.Services;

namespace GalmeFen.Installer.Tests;

/// <summary>
/// xUnit creates a fresh instance for each test, so each test gets its own temporary Allplan copy,
/// and Dispose deletes it.
/// </summary>
public sealed class InstallerServiceTests : IDisposable
{
    private readonly TestInstallation _installation = new();

    public void Dispose() => _installation.Dispose();

    [Fact]
    public async Task EtcPackage_IsInstalledIntoProgramData_FoundByItsLog_AndRemoved()
    {
        var installer = _installation.InstallerService;
        // The Etc entry is expected under ProgramDataPath, and the package also carries the folder
        // entries Etc/ and Etc/GalmeFen/.
        var version = _installation.AddPackage(("Etc/GalmeFen/Einstellungen.xml", "<Einstellungen />"));
        var install = TestInstallation.Operation(InstallerAction.Install, version);

        // DoOperationAsync reports success and sets the operation's State to Done.
        Assert.True(await installer.DoOperationAsync(install));
        Assert.Equal(InstallerOperationState.Done, install.State);
        var file = Path.Combine(_installation.ProgramDataPath, "Etc", "GalmeFen", "Einstellungen.xml");
        Assert.Equal("<Einstellungen />", File.ReadAllText(file));

        // Single holds because only the 2024 installation has an existing program folder.
        var allplan = Assert.Single(_installation.AllplanService.GetInstallations());
        // The map goes from install key to Allplan major, here 2024.
        Assert.Equal(2024, installer.GetInstalledComponents([allplan])[version.InstallKey]);
        var (logPath, log) = await installer.GetInstallationLogAsync(version.InstallKey, allplan);
        Assert.Equal(Path.Combine(_installation.ProgramDataPath, "Etc", $"{version.InstallKey:D}.mmil"), logPath);
        // Only Etc/GalmeFen/ is expected as created even though the package also has an Etc/
        // entry, and the removal below expects Etc to remain.
        Assert.Equal(["Etc/GalmeFen/"], log.CreatedDirectories);
        // Der Lizenzserver lehnt die Registrierung ab; die Installation bleibt.
        Assert.Equal(Guid.Empty, log.RegistrationKey);

        var remove = TestInstallation.Operation(InstallerAction.Remove, version);
        Assert.True(await installer.DoOperationAsync(remove));
        // Removal is expected to delete the created folder and the log file, and to leave no
        // installed component for this Allplan.
        Assert.False(Directory.Exists(Path.GetDirectoryName(file)));
        Assert.False(File.Exists(logPath));
        Assert.True(Directory.Exists(Path.Combine(_installation.ProgramDataPath, "Etc")));
        Assert.Empty(installer.GetInstalledComponents(allplan));
    }

    [Fact]
    public async Task ProjectPackage_IsInstalledIntoNetPathWithItsProject_AndRemoved()
    {
        var installer = _installation.InstallerService;
        // Files under Prj and Std are expected under NetPath, not ProgramDataPath.
        var version = _installation.AddPackage(
            ("Prj/Demo.prj/project1.dat", "aus dem Paket"),
            ("Prj/Demo.prj/Plan.ndw", "Plan"),
            ("Std/GalmeFen/Symbol.sym", "Symbol"));

        Assert.True(await installer.DoOperationAsync(TestInstallation.Operation(InstallerAction.Install, version)));
        var project = Path.Combine(_installation.NetPath, "Prj", "Demo.prj");
        Assert.Equal("Plan", File.ReadAllText(Path.Combine(project, "Plan.ndw")));
        // project1.dat stammt von prjtool, nicht aus dem Paket.
        Assert.StartsWith("Demo (localhost)", File.ReadAllText(Path.Combine(project, "project1.dat")));
        var (logPath, log) = await installer.GetInstallationLogAsync(version.InstallKey, _installation.AllplanService.GetInstallation(2024)!);
        // Here the log is expected in NetPath/Std, beside the Std files.
        Assert.Equal(Path.Combine(_installation.NetPath, "Std", $"{version.InstallKey:D}.mmil"), logPath);
        // Projects are recorded by name, without the .prj folder suffix.
        Assert.Equal(["Demo"], log.CreatedProjects);

        Assert.True(await installer.DoOperationAsync(TestInstallation.Operation(InstallerAction.Remove, version)));
        // Removal is expected to delete the whole project folder, Std/GalmeFen and the log.
        Assert.False(Directory.Exists(project));
        Assert.False(Directory.Exists(Path.Combine(_installation.NetPath, "Std", "GalmeFen")));
        Assert.False(File.Exists(logPath));
    }

    [Fact]
    public async Task DownloadOnly_KeepsPackageOfRightSize_AndFailsWhenTheServerRefusesIt()
    {
        var kept = _installation.AddPackage(("Etc/a.txt", "a"));
        var download = TestInstallation.Operation(InstallerAction.DownloadOnly, kept);
        Assert.True(await _installation.InstallerService.DoOperationAsync(download));
        Assert.Equal(InstallerOperationState.Done, download.State);
        // A kept package is stored in DownloadPath under its install key in D format, with no
        // extension.
        Assert.True(File.Exists(Path.Combine(_installation.DownloadPath, $"{kept.InstallKey:D}")));

        var outdated = _installation.AddPackage(("Etc/b.txt", "b"));
        // One byte more than the stored file: the stored package is then expected not to count, so
        // the download is tried, the licence server refuses it, and the operation fails with no
        // file left under that key.
        outdated.SizeBytes++;
        var fetch = TestInstallation.Operation(InstallerAction.DownloadOnly, outdated);
        Assert.False(await _installation.InstallerService.DoOperationAsync(fetch));
        Assert.Equal(InstallerOperationState.Failed, fetch.State);
        Assert.False(File.Exists(Path.Combine(_installation.DownloadPath, $"{outdated.InstallKey:D}")));
    }

    [Fact]
    public async Task Install_Fails_ForAllplanWithoutProgramFolder_AndForEntryOutsideItsRoot()
    {
        var version = _installation.AddPackage(("Etc/a.txt", "a"));
        // 2023 is configured, but its program folder was never created, so GetInstallations drops
        // it and no Allplan is found.
        var withoutAllplan = TestInstallation.Operation(InstallerAction.Install, version, allplanVersion: 2023);
        Assert.False(await _installation.InstallerService.DoOperationAsync(withoutAllplan));
        Assert.Equal(InstallerOperationState.Failed, withoutAllplan.State);

        // ../b.txt climbs out of its root; resolved against ProgramDataPath or NetPath it would
        // land at AllplanPath/b.txt, which is checked.
        var escaping = TestInstallation.Operation(InstallerAction.Install, _installation.AddPackage(("Etc/a.txt", "a"), ("../b.txt", "b")));
        Assert.False(await _installation.InstallerService.DoOperationAsync(escaping));
        Assert.Equal(InstallerOperationState.Failed, escaping.State);
        Assert.False(File.Exists(Path.Combine(_installation.AllplanPath, "b.txt")));
    }

    [Fact]
    public async Task CheckHealth_IsTrueAgainstTheStandIn_AndFalseWhenUnreachable()
    {
        // The configured licence server answers its health route with success.
        Assert.True(await _installation.LicenseService.CheckHealth());
        // An address where the test expects no server; the connection failure turns into false
        // rather than an exception.
        var unreachable = new LicenseService(new HttpClient { BaseAddress = new Uri("http://127.0.0.1:9/") });
        Assert.False(await unreachable.CheckHealth());
    }
}
