/*
 * Hashes text with MD5 over its UTF-8 bytes and gives the digest as hex, through one shared static
 * instance.
 */
using System.Security.Cryptography;
using System.Text;

public class HttpManager
{
    public static HttpManager instance = new HttpManager();

    /// <summary>
    /// UTF-8 文本的 MD5，32 位小写十六进制
    /// </summary>
    public string makeMD5(string text)
    {
        byte[] hash;
        using (MD5 md5 = MD5.Create())
        {
            hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
        StringBuilder sb = new StringBuilder();
        foreach (byte b in hash)
        {
            // Pads each byte to two digits, so byte 10 gives "0a", not "a".
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }
}
