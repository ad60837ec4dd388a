// Seals and opens every websocket packet of the client (and of the server stand-in): AES-128-CBC, PKCS7, fixed key and IV.
using System.Security.Cryptography;
using System.Text;

public static class AESUtils
{
    private static readonly byte[] Key = Encoding.ASCII.GetBytes("PeltaRen#AES#Key");
    private static readonly byte[] IV = Encoding.ASCII.GetBytes("PeltaRen#AES#IV.");

    private static Aes Create()
    {
        var aes = Aes.Create();
        aes.Key = Key;
        return aes;
    }

    public static byte[] EncodeAES(byte[] data)
    {
        using var aes = Create();
        return aes.EncryptCbc(data, IV, PaddingMode.PKCS7);
    }

    public static byte[] DecodeAES(byte[] data)
    {
        using var aes = Create();
        return aes.DecryptCbc(data, IV, PaddingMode.PKCS7);
    }
}
