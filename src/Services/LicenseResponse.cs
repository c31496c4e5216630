/*
 * Answer of the licence server: success, or the errors that tell why a request was refused, and
 * the data where the request returns some.
 */
namespace GalmeFen.Installer.Services;

public class LicenseResponse
{
    public bool IsSuccess { get; set; }
    public List<string> Errors { get; set; } = [];
}

public class LicenseResponse<T> : LicenseResponse
{
    public T? Data { get; set; }
}
