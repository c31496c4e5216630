/*
 * Mask token 'X' for one character of a licence key, a hexadecimal digit of its GUID; the licence
 * key input's mask writes it in the GUID's groups.
 */
using Telerik.Windows.Controls.MaskedInput.Tokens;

namespace GalmeFen.Installer.Controls;

public class LicenseKeyToken : ITokenValidationRule
{
    public bool IsRequired => true;

    public char Token => 'X';

    public TokenTypes Type => TokenTypes.AlphaNumeric;

    public string ValidChars => "0123456789abcdefABCDEF";

    public bool IsValid(char character) => ValidChars.Contains(character);
}
