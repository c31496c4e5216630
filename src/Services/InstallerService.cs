/*
 * Installs, removes and downloads component packages for an Allplan installation, and records each
 * installation in a log file named after its install key. DoOperationAsync sends a queued
 * operation to InstallAsync, RemoveAsync or DownloadAsync. Installing makes sure the zip package
 * is in the storage folder, extracts it, registers license usage and saves an InstallationLog of
 * the projects, directories and files it created. Removal reads that log back to undo those steps.
 * The license key comes from the shared memory cache, and downloaded packages go to
 * ComponentStoragePath or, when that is null, to a per-instance temp folder that Dispose deletes.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using GalmeFen.Installer.Allplan;
using GalmeFen.Installer.Models;

using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace GalmeFen.Installer.Services;

public class InstallerService : IInstallerService, IDisposable
{
    private readonly ILicenseService _licenseService;
    private readonly IAllplanService _allplanService;
    private readonly IMemoryCache _cache;
    private readonly ILogger<InstallerService> _logger;
    /// <summary>
    /// Random folder name under the temp path. The constructor does not create it;
    /// DownloadComponentAsync creates it when it is first used as storage.
    /// </summary>
    private readonly string _workingDirectory;

    // Um ZipArchivEntry-Dateinamen mit Umlauten lesen zu können
    static InstallerService() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public InstallerService(ILicenseService licenseService, IAllplanService allplanService, IMemoryCache cache, ILogger<InstallerService> logger)
    {
        _licenseService = licenseService;
        _allplanService = allplanService;
        _cache = cache;
        _logger = logger;
        _workingDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    }

    /// <summary>
    /// When set, packages are stored here and kept after install. When null, the temp working
    /// directory is used and CleanUp deletes each package after a successful install.
    /// </summary>
    public string ComponentStoragePath { get; set; }

    #region IInstallerService

    /// <summary>
    /// Maps each installed component key to the major version of the installation it was found in.
    /// ToDictionary throws ArgumentException if a key occurs twice, for example when the same
    /// component is logged in two installations, or in both Etc and Std of one installation.
    /// </summary>
    public Dictionary<Guid, int> GetInstalledComponents(IEnumerable<AllplanInstallation> allplanInstallations)
    {
        return allplanInstallations
            .Select(i => GetInstalledComponents(i).Select(key => (key, i.Version.Major)))
            .SelectMany(e => e)
            .ToDictionary(
                e => e.key,
                e => e.Major);
    }
    /// <summary>
    /// Reads install keys from the names of *.mmil log files in ProgramDataPath\Etc and in Std
    /// under the network root. A missing folder yields no keys. Names that are not "D"-format GUIDs
    /// are skipped, and so is Guid.Empty. Etc keys come first and duplicates are kept.
    /// </summary>
    public List<Guid> GetInstalledComponents(AllplanInstallation allplanInstallation)
    {
        string etcLogFolderPath = Path.Combine(allplanInstallation.ProgramDataPath, "Etc");
        // Same root choice as InstallAsync and GetLogAsync, so the logs are looked up where an
        // install wrote them.
        var rootFolderPath = allplanInstallation.NetManager.IsCheckedOut ? allplanInstallation.NetManager.CheckedOutNetPath : allplanInstallation.NetPath;
        string stdLogFolderPath = Path.Combine(rootFolderPath, "Std");
        IEnumerable<Guid> etcInstallKeys = !Directory.Exists(etcLogFolderPath)
            ? Enumerable.Empty<Guid>()
            : Directory.GetFiles(etcLogFolderPath, "*.mmil")
                .Select(f => Guid.TryParseExact(Path.GetFileNameWithoutExtension(f), "D", out Guid id) ? id : Guid.Empty)
                .Where(id => id != Guid.Empty);
        IEnumerable<Guid> stdInstallKeys = !Directory.Exists(stdLogFolderPath)
            ? Enumerable.Empty<Guid>()
            : Directory.GetFiles(stdLogFolderPath, "*.mmil")
                .Select(f => Guid.TryParseExact(Path.GetFileNameWithoutExtension(f), "D", out Guid id) ? id : Guid.Empty)
                .Where(id => id != Guid.Empty);
        return etcInstallKeys.Concat(stdInstallKeys).ToList();
    }
    public async Task<(string LogPath, InstallationLog Log)> GetInstallationLogAsync(Guid installationKey, AllplanInstallation allplanInstallation)
    {
        return await GetLogAsync(installationKey, allplanInstallation);
    }

    /// <summary>
    /// Only queued operations run; any other state returns false and leaves the state unchanged.
    /// Any exception, including the NotImplementedException for an unknown action, sets the state
    /// to Failed, is logged and turns into false, so callers never see it.
    /// </summary>
    public async Task<bool> DoOperationAsync(InstallerOperation operation)
    {
        if (operation.State != InstallerOperationState.Queued) return false;

        try
        {
            return operation.Action switch
            {
                InstallerAction.Install => await InstallAsync(operation),
                InstallerAction.Remove => await RemoveAsync(operation),
                InstallerAction.DownloadOnly => await DownloadAsync(operation),
                _ => throw new NotImplementedException($"InstallerAction '{operation.Action}' wird nicht unterstützt"),
            };
        }
        catch (Exception ex)
        {
            operation.State = InstallerOperationState.Failed;
            _logger.LogError(ex, "{Action} von {Component} ({InstallKey} fehlgeschlagen)",
                operation.Action, operation.TargetName, operation.Version.InstallKey);
            return false;
        }
    }

    #endregion IInstallerService

    #region VorgangAusführen

    /// <summary>
    /// True when a storage path is set; CleanUp then leaves the package in place.
    /// </summary>
    private bool ShouldKeepDownloadedComponents => ComponentStoragePath is not null;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Deletes the temp working directory recursively. Errors such as a locked file are swallowed
    /// so disposal does not throw.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (Directory.Exists(_workingDirectory))
            {
                try { Directory.Delete(_workingDirectory, recursive: true); }
                catch { }
            }
        }
    }

    private string EffectiveComponentStoragePath => ComponentStoragePath ?? _workingDirectory;    // Aufräumen löscht Arbeitsverzeichnis.

    /// <summary>
    /// If any step throws, CleanUp is skipped and DoOperationAsync marks the operation Failed.
    /// Files extracted up to that point stay on disk and no log is written, so RemoveAsync cannot
    /// find this install afterwards.
    /// </summary>
    private async Task<bool> InstallAsync(InstallerOperation operation)
    {
        operation.State = InstallerOperationState.Active;

        var allplanInstallation = _allplanService.GetInstallation(operation.Product.AllplanVersion);
        if (allplanInstallation is null)
        {
            throw new($"Allplan {operation.Product.AllplanVersion} Installation wurde nicht gefunden");
        }

        var installerPackagePath = await EnsureInstallerPackageExistsAsync(operation);
        // Entry names are decoded with the current culture's OEM code page so that umlauts in
        // names read correctly. This needs the code page provider registered in the static
        // constructor.
        using (var archive = ZipFile.Open(installerPackagePath, ZipArchiveMode.Read, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage)))
        {
            // Entries with an empty Name are folder entries whose FullName ends with "/"; all
            // other entries are files.
            var directories = archive.Entries.Where(e => e.Name == string.Empty).ToList();
            var files = archive.Entries.Where(e => e.Name != string.Empty).ToList();
            // Chooses the target. If the first segment of any folder entry is "Etc" (any case),
            // the whole archive is extracted under ProgramDataPath; for example "Etc/Foo/" splits
            // into ["Etc","Foo"]. Otherwise it goes under the network root. Only folder entries
            // are checked here, not file entries.
            if (directories.Select(d => d.FullName.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    .Any(p => p.Length > 0 && p[0].ToUpperInvariant() == "Etc".ToUpperInvariant()))
            {
                var createdDirectories = new List<string>();
                var createdFiles = new List<string>();
                var rootPath = allplanInstallation.ProgramDataPath;

                // Shorter paths come first, so a parent is created and recorded before its
                // children. If a child came first, CreateDirectory would build the parent
                // implicitly, and the parent would never be listed in the log.
                foreach (var directory in directories.OrderBy(d => d.FullName.Length))
                {
                    // GetEntryPath throws for an entry that would land outside rootPath.
                    var directoryPath = GetEntryPath(rootPath, directory.FullName);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                        createdDirectories.Add(directory.FullName);
                    }
                }
                // An existing file is replaced, and it is still logged as created, so a later
                // removal deletes it as well.
                foreach (var file in files)
                {
                    var filePath = GetEntryPath(rootPath, file.FullName);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    // File.Create needs the parent folder to exist already, either from a folder
                    // entry or from the installation itself.
                    using var outStream = File.Create(filePath);
                    using var zipStream = file.Open();
                    await zipStream.CopyToAsync(outStream);
                    createdFiles.Add(file.FullName);
                }

                // Registration runs only after extraction. A failed registration gives Guid.Empty
                // rather than an exception.
                var registrationKey = await RegisterAsync(operation);
                // This branch never creates projects, so CreatedProjects stays empty.
                var log = new InstallationLog
                {
                    AllplanVersionMajor = allplanInstallation.Version.Major,
                    InstallKey = operation.Version.InstallKey,
                    ProductName = operation.Product.ProductName,
                    ComponentName = operation.Component.Name,
                    ComponentVersionMajor = operation.Version.VersionMajor,
                    ComponentVersionMinor = operation.Version.VersionMinor,
                    ComponentVersionPatch = operation.Version.VersionPatch,
                    Timestamp = DateTime.Now,
                    CreatedProjects = new List<string>(),
                    CreatedDirectories = createdDirectories,
                    CreatedFiles = createdFiles,
                    RegistrationKey = registrationKey,
                };
                // GetInstalledComponents and GetLogAsync look for the log in this Etc folder.
                var logPath = Path.Combine(rootPath, "Etc");
                await log.SaveAsync(logPath);
            }
            else
            {
                // Die Datei "Prj/Project1.Dat.xml.bak" wird immer wieder erzeugt!
                var excludedFiles = new HashSet<string> { "project1.dat", "project1.uuid", "Project1.Dat.xml", "Project1.Dat.xml.bak" };
                // Project names come only from folder entries with exactly two segments of the
                // form "Prj/<name>.prj". For example, "Prj/Demo.prj/" gives "Demo", while
                // "Prj/Demo.prj/Sub/" has three segments and is ignored. Distinct compares names
                // case-sensitively.
                var projects = directories.Select(d => d.FullName.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    .Where(p => p.Length == 2 && p[0].ToUpperInvariant() == "Prj".ToUpperInvariant() && p[1].ToUpperInvariant().EndsWith(".prj".ToUpperInvariant()))
                    .Select(p => p[1].Substring(0, p[1].Length - ".prj".Length))
                    .Distinct()
                    .ToList();
                var createdProjects = new List<string>();
                var createdFiles = new List<string>();
                var createdDirectories = new List<string>();

                // Only projects that prjtool newly creates are recorded, so a removal erases only
                // those and leaves projects that already existed.
                foreach (var project in projects)
                {
                    if (await CreateProjectAsync(project, allplanInstallation))
                        createdProjects.Add(project);
                }

                // Uses the checked-out network path when the net manager is checked out, otherwise
                // NetPath. The log later lands in Std under this same root.
                var rootPath = allplanInstallation.NetManager.IsCheckedOut ? allplanInstallation.NetManager.CheckedOutNetPath : allplanInstallation.NetPath;
                foreach (var directory in directories.OrderBy(d => d.FullName.Length))
                {
                    var directoryPath = GetEntryPath(rootPath, directory.FullName);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                        createdDirectories.Add(directory.FullName);
                    }
                }
                // Matching against the exclusion set uses the entry's last segment and the
                // HashSet's default case-sensitive comparison.
                foreach (var file in files)
                {
                    if (!excludedFiles.Contains(file.Name))
                    {
                        var filePath = GetEntryPath(rootPath, file.FullName);
                        // Unlike the Etc branch, there is no delete first. File.Create overwrites
                        // and truncates an existing file.
                        using var outStream = File.Create(filePath);
                        using var zipStream = file.Open();
                        await zipStream.CopyToAsync(outStream);
                        createdFiles.Add(file.FullName);
                    }
                }

                var registrationKey = await RegisterAsync(operation);
                var log = new InstallationLog
                {
                    AllplanVersionMajor = allplanInstallation.Version.Major,
                    InstallKey = operation.Version.InstallKey,
                    ProductName = operation.Product.ProductName,
                    ComponentName = operation.Component.Name,
                    ComponentVersionMajor = operation.Version.VersionMajor,
                    ComponentVersionMinor = operation.Version.VersionMinor,
                    ComponentVersionPatch = operation.Version.VersionPatch,
                    Timestamp = DateTime.Now,
                    CreatedProjects = createdProjects,
                    CreatedDirectories = createdDirectories,
                    CreatedFiles = createdFiles,
                    RegistrationKey = registrationKey,
                };
                var logPath = Path.Combine(rootPath, "Std");
                await log.SaveAsync(logPath);
            }
        }
        // Reached only after extraction, registration and saving the log have all succeeded.
        CleanUp(operation);
        operation.State = InstallerOperationState.Done;
        return true;
    }
    /// <summary>
    /// Uses the install key of Component.InstalledVersion, not operation.Version. The order is
    /// projects, then files, then folders, then the log file, and last the license unregistration.
    /// </summary>
    private async Task<bool> RemoveAsync(InstallerOperation operation)
    {
        operation.State = InstallerOperationState.Active;

        var allplanInstallation = _allplanService.GetInstallation(operation.Product.AllplanVersion);
        if (allplanInstallation is null)
        {
            throw new($"Allplan {operation.Product.AllplanVersion} Installation wurde nicht gefunden");
        }

        // Throws when no log exists in either Etc or Std, so nothing is removed.
        var (logPath, log) = await GetLogAsync(operation.Component.InstalledVersion.InstallKey, allplanInstallation);
        // The root is the parent of the log's folder. For example, "C:\Data\Etc\k.mmil" gives the
        // folder "C:\Data\Etc" and the root "C:\Data". This is the same root the logged relative
        // entry names were written under.
        var rootFolderPath = Directory.GetParent(Path.GetDirectoryName(logPath)).FullName;
        foreach (var projectName in log.CreatedProjects)
        {
            // A prjtool failure throws here and stops the removal before any file is deleted.
            await RemoveProjectAsync(projectName, allplanInstallation);
        }
        foreach (var fileName in log.CreatedFiles)
        {
            // The logged names are zip FullNames with "/" separators, combined onto the root.
            // Files that are already gone are skipped.
            var filePath = Path.Combine(rootFolderPath, fileName);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            await Task.Delay(1);
        }
        // Longest paths go first so children are handled before parents. A folder is deleted only
        // when it is empty, so folders that still hold other content stay.
        foreach (var directory in log.CreatedDirectories.OrderByDescending(d => d.Length))
        {
            var directoryPath = Path.Combine(rootFolderPath, directory);
            if (Directory.Exists(directoryPath) && !Directory.GetFiles(directoryPath).Any() && !Directory.GetDirectories(directoryPath).Any())
            {
                Directory.Delete(path: directoryPath, recursive: false);
            }
            await Task.Delay(1);
        }
        // The log is gone before unregistering. A failed unregistration is only logged as a
        // warning, and the operation still ends Done.
        File.Delete(logPath);
        await UnregisterAsync(log.RegistrationKey);
        operation.State = InstallerOperationState.Done;
        return true;
    }
    /// <summary>
    /// Uses the license key from the cache. On failure it logs the first error and returns
    /// Guid.Empty, which UnregisterAsync later treats as "never registered".
    /// </summary>
    private async Task<Guid> RegisterAsync(InstallerOperation operation)
    {
        var registerResponse = await _licenseService.RegisterLicenseUsageAsync(_cache.Get<string>(CacheItems.LicenseKey), operation.Version.InstallKey);
        Guid registrationKey = Guid.Empty;
        if (registerResponse.IsSuccess)
        {
            registrationKey = registerResponse.Data.RegistrationKey;
        }
        else
        {
            _logger.LogWarning("Installation von '{Component}' konnte nicht registriert werden; Fehler: {Error}", operation.TargetName, registerResponse.Errors.First());
        }
        return registrationKey;
    }
    private async Task<bool> UnregisterAsync(Guid registrationKey)
    {
        // Guid.Empty means registration failed at install, so the license service is not called.
        if (registrationKey == Guid.Empty) return false;

        var unregisterResponse = await _licenseService.UnregisterLicenseUsageAsync(registrationKey);
        if (unregisterResponse.IsSuccess)
        {
            return true;
        }
        else
        {
            _logger.LogWarning("'{RegistrationKey}' konnte nicht deregistriert werden; Fehler: {Error}", registrationKey, unregisterResponse.Errors.First());
        }
        return false;
    }

    /// <summary>
    /// Only fetches the package into the storage folder; nothing is extracted or registered.
    /// </summary>
    private async Task<bool> DownloadAsync(InstallerOperation operation)
    {
        operation.State = InstallerOperationState.Active;

        await EnsureInstallerPackageExistsAsync(operation);

        operation.State = InstallerOperationState.Done;
        return true;
    }
    /// <summary>
    /// An existing package is reused only if its byte length equals SizeBytes exactly. For example,
    /// a 4 MB partial file for an expected 5 MB package is deleted and downloaded again.
    /// </summary>
    private async Task<string> EnsureInstallerPackageExistsAsync(InstallerOperation operation)
    {
        var componentPath = GetComponentPath(operation);
        var componentFileInfo = new FileInfo(componentPath);    // Existenz und Filesize prüfen.
        if (componentFileInfo.Exists)
        {
            if (componentFileInfo.Length == operation.Version.SizeBytes)
            {
                return componentPath;
            }
            componentFileInfo.Delete(); // Runtergeladenes Installationspaket hat eine nicht zu dieser Version passende Dateigröße; bereinigen.
        }
        await DownloadComponentAsync(operation.Version.InstallKey, componentPath);
        return componentPath;
    }
    /// <summary>
    /// Creates the storage folder on demand, which for the temp working directory is the first time
    /// it exists. The license key comes from the cache.
    /// </summary>
    private async Task DownloadComponentAsync(Guid installKey, string componentPath)
    {
        var licenseKey = _cache.Get<string>(CacheItems.LicenseKey);
        if (!Directory.Exists(EffectiveComponentStoragePath))
        {
            Directory.CreateDirectory(EffectiveComponentStoragePath);
        }
        await _licenseService.DownloadComponentAsync(installKey, licenseKey, componentPath);
    }

    /// <summary>
    /// A failed delete is logged, not thrown, so an install that is already complete is not
    /// reported as failed.
    /// </summary>
    private void CleanUp(InstallerOperation operation)
    {
        if (ShouldKeepDownloadedComponents) return;

        string componentPath = GetComponentPath(operation);
        if (File.Exists(componentPath))
        {
            try
            {
                File.Delete(componentPath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Installationspaket {ComponentPath} konnte nicht bereinigt werden", componentPath);
            }
        }
    }

    /// <summary>
    /// The package path is the storage folder plus the install key in "D" format, with no
    /// extension. Download, install and cleanup all derive the same path this way.
    /// </summary>
    private string GetComponentPath(InstallerOperation operation)
    {
        return Path.Combine(EffectiveComponentStoragePath, operation.Version.InstallKey.ToString("D"));
    }

    /// <summary>
    /// Resolves an entry against the root and rejects any result outside it. For example, root
    /// "C:\Data" with "../x" gives "C:\x", which does not start with "C:\Data\", so it throws.
    /// Adding the separator keeps "C:\Data2\x" from passing. An empty root means the current
    /// directory, and the comparison ignores case.
    /// </summary>
    private static string GetEntryPath(string rootPath, string entryName)
    {
        var fullRoot = Path.GetFullPath(string.IsNullOrEmpty(rootPath) ? "." : rootPath);
        var rootWithSeparator = Path.EndsInDirectorySeparator(fullRoot) ? fullRoot : fullRoot + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(Path.Combine(fullRoot, entryName));
        if (!fullPath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException($"Eintrag '{entryName}' liegt außerhalb von '{fullRoot}'");
        }
        return fullPath;
    }

    /// <summary>
    /// The Etc log takes precedence over the Std log. If neither file exists, it throws.
    /// </summary>
    private static async Task<(string, InstallationLog)> GetLogAsync(Guid installKey, AllplanInstallation allplanInstallation)
    {
        string etcLogFolderPath = Path.Combine(allplanInstallation.ProgramDataPath, "Etc");
        var rootFolderPath = allplanInstallation.NetManager.IsCheckedOut ? allplanInstallation.NetManager.CheckedOutNetPath : allplanInstallation.NetPath;
        string stdLogFolderPath = Path.Combine(rootFolderPath, "Std");
        var etcLogFilePath = Path.Combine(etcLogFolderPath, $"{installKey.ToString("D")}.mmil");
        var stdLogFilePath = Path.Combine(stdLogFolderPath, $"{installKey.ToString("D")}.mmil");
        if (File.Exists(etcLogFilePath))
        {
            return (etcLogFilePath, await InstallationLog.LoadAsync(etcLogFilePath));
        }
        if (File.Exists(stdLogFilePath))
        {
            return (stdLogFilePath, await InstallationLog.LoadAsync(stdLogFilePath));
        }
        throw new($"InstallLog für '{installKey}' in Allplan {allplanInstallation.Version.Major} wurde nicht gefunden");
    }

    /// <summary>
    /// First runs prjtool with -getpath, which writes to a temp file. Non-empty output means the
    /// project exists, and the method returns false. Otherwise it runs -create with the net
    /// manager's host name; a non-zero exit code throws. The temp file is deleted in finally, with
    /// errors ignored.
    /// </summary>
    private static async Task<bool> CreateProjectAsync(string projectName, AllplanInstallation allplanInstallation)
    {
        string projectToolPath = Path.Combine(allplanInstallation.ProgramPath, "prjtool.exe");
        // GetTempFileName creates an empty file, so "missing" below means the file was removed,
        // and "empty" means no path was written.
        var outputFilePath = Path.GetTempFileName();
        try
        {
            using var checkProcess = Process.Start(new ProcessStartInfo
            {
                FileName = projectToolPath,
                ArgumentList = { projectName, "-getpath", outputFilePath },
                WindowStyle = ProcessWindowStyle.Hidden
            }) ?? throw new Exception($"'{projectToolPath}' konnte nicht gestartet werden");
            // The exit code of the check is not read; only the output file's length decides the
            // result.
            await checkProcess.WaitForExitAsync();
            FileInfo fileInfo = new(outputFilePath);
            if (!fileInfo.Exists)
            {
                throw new Exception($"'Prjtool-Ausgabedatei {outputFilePath}' nicht vorhanden");
            }
            else
            if (fileInfo.Length > 0)
            {
                // Existiert bereits
                return false;
            }

            using var createProcess = Process.Start(new ProcessStartInfo
            {
                FileName = projectToolPath,
                ArgumentList = { projectName, "-create", allplanInstallation.NetManager.Hostname },
                WindowStyle = ProcessWindowStyle.Hidden
            }) ?? throw new Exception($"'{projectToolPath}' konnte nicht gestartet werden");

            await createProcess.WaitForExitAsync();
            if (createProcess.ExitCode != 0)
            {
                throw new Exception($"Fehler beim Erstellen von Projekt '{projectName}' (ExitCode = {createProcess.ExitCode})");
            }
            return true;
        }
        finally
        {
            try
            {
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }
            }
            catch
            { }
        }
    }
    /// <summary>
    /// Mirrors CreateProjectAsync. Empty -getpath output means the project is already gone, and the
    /// method returns false. Otherwise it runs -erase_y, and a non-zero exit code throws. The temp
    /// file is deleted in finally, with errors ignored.
    /// </summary>
    private static async Task<bool> RemoveProjectAsync(string projectName, AllplanInstallation allplanInstallation)
    {
        string projectToolPath = Path.Combine(allplanInstallation.ProgramPath, "prjtool.exe");
        var outputFilePath = Path.GetTempFileName();
        try
        {
            using var checkProcess = Process.Start(new ProcessStartInfo
            {
                FileName = projectToolPath,
                ArgumentList = { projectName, "-getpath", outputFilePath },
                WindowStyle = ProcessWindowStyle.Hidden
            }) ?? throw new Exception($"'{projectToolPath}' konnte nicht gestartet werden");

            await checkProcess.WaitForExitAsync();
            FileInfo fileInfo = new(outputFilePath);
            if (!fileInfo.Exists)
                throw new Exception($"'Prjtool-Ausgabedatei {outputFilePath}' nicht vorhanden");
            else
            if (fileInfo.Length == 0)
            {
                // Existiert bereits nicht mehr
                return false;
            }

            using var eraseProcess = Process.Start(new ProcessStartInfo
            {
                FileName = projectToolPath,
                ArgumentList = { projectName, "-erase_y" },
                WindowStyle = ProcessWindowStyle.Hidden
            }) ?? throw new Exception($"'{projectToolPath}' konnte nicht gestartet werden");

            await eraseProcess.WaitForExitAsync();
            if (eraseProcess.ExitCode != 0)
            {
                throw new Exception($"Fehler beim Entfernen von Projekt '{projectName}' (ExitCode = {eraseProcess.ExitCode})");
            }
            return true;
        }
        finally
        {
            try
            {
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }
            }
            catch
            { }
        }
    }
    #endregion VorgangAusführen
}
