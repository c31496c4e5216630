/*
 * Client of the licence server (base address from the setting LicenseService:BaseAddress): health
 * check, product catalogue of a licence key, registration of installed components, and package
 * downloads.
 */
using System.Net.Http;
using System.Net.Http.Json;
using GalmeFen.Installer.Models;

namespace GalmeFen.Installer.Services;

public class LicenseService : ILicenseService
{
    /// <summary>
    /// Shared client whose BaseAddress comes from the settings; relative URIs such as "health"
    /// resolve against it, so the base address needs a trailing slash to keep its own path.
    /// </summary>
    private readonly HttpClient _httpClient;

    public LicenseService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Any non-2xx status gives false, and so do connection errors and timeouts, which HttpClient
    /// raises as HttpRequestException and TaskCanceledException; any other exception still
    /// propagates.
    /// </summary>
    public async Task<bool> CheckHealth()
    {
        try
        {
            using var response = await _httpClient.GetAsync("health");
            return response.IsSuccessStatusCode;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            return false;
        }
    }

    /// <summary>
    /// A refused key arrives as a response with IsSuccess false rather than as an exception,
    /// because the body is read whatever the status.
    /// </summary>
    public Task<LicenseResponse<List<InstallerProduct>>> GetProductsAsync(string licenseKey)
        => PostAsync<LicenseResponse<List<InstallerProduct>>>("api/products", new { licenseKey });

    public Task<LicenseResponse<LicenseRegistration>> RegisterLicenseUsageAsync(string licenseKey, Guid installKey)
        => PostAsync<LicenseResponse<LicenseRegistration>>("api/registrations", new { licenseKey, installKey });

    public async Task<LicenseResponse> UnregisterLicenseUsageAsync(Guid registrationKey)
    {
        using var response = await _httpClient.DeleteAsync($"api/registrations/{registrationKey:D}");
        return await ReadAsync<LicenseResponse>(response);
    }

    /// <summary>
    /// The status is checked before any file is created, so a refused download throws and leaves
    /// nothing at path; the refusal's errors are joined, e.g. ["a", "b"] gives "a; b". On success
    /// File.Create replaces any file already at path.
    /// </summary>
    public async Task DownloadComponentAsync(Guid installKey, string licenseKey, string path)
    {
        using var response = await _httpClient.PostAsJsonAsync("api/downloads", new { installKey, licenseKey });
        if (!response.IsSuccessStatusCode)
        {
            var refusal = await ReadAsync<LicenseResponse>(response);
            throw new InvalidOperationException($"Download von '{installKey}' abgelehnt: {string.Join("; ", refusal.Errors)}");
        }
        await using var file = File.Create(path);
        await response.Content.CopyToAsync(file);
    }

    /// <summary>
    /// No status check here: ReadAsync parses the body of error answers too.
    /// </summary>
    private async Task<T> PostAsync<T>(string requestUri, object request)
    {
        using var response = await _httpClient.PostAsJsonAsync(requestUri, request);
        return await ReadAsync<T>(response);
    }

    /// <summary>
    /// A body that is the JSON literal null becomes an InvalidDataException naming the numeric
    /// status, e.g. 403.
    /// </summary>
    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        => await response.Content.ReadFromJsonAsync<T>()
            ?? throw new InvalidDataException($"Leere Antwort des Lizenzservers ({(int)response.StatusCode})");
}
