/*
 * Hashes a string's UTF-8 bytes with MD5 and returns 32 lowercase hex characters, two for each
 * byte.
 */
using System.Security.Cryptography;
using System.Text;

public partial class SafePlayerPrefs
{
    private string Md5Sum(string strToEncrypt)
    {
        byte[] hashBytes = MD5.HashData(Encoding.UTF8.GetBytes(strToEncrypt));

        StringBuilder hashString = new StringBuilder();
        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString.Append(hashBytes[i].ToString("x2"));
        }
        return hashString.ToString();
    }
}
