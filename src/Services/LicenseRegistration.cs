/*
 * Data of a granted registration: the key that later unregisters it.
 */
namespace GalmeFen.Installer.Services;

public class LicenseRegistration
{
    public Guid RegistrationKey { get; set; }
}
