using System.Security.Cryptography;
using System.Text;

namespace API_SOLMEVIA.Utils;

public static class Cryptography
{
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("API_SOLMEVIA profile photo"));

    // Encrypts the text with a fixed key and IV, so the same text gives the same hex string, safe in a file name.
    public static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        return Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Key.AsSpan(0, 16)));
    }
}
