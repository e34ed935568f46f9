using System.Security.Cryptography;
using System.Text;

namespace Zalvavia.Workflow.Engine.Testing;

/// <summary>
/// The standard security handler of a PDF (RC4 128 bit, revision 3) with a given user password and an
/// unknown owner password, for test PDFs that hold no strings or streams, so nothing else needs
/// encrypting.
/// </summary>
public static class StandardSecurity
{
    /// <summary>The trailer entries (/Encrypt as object <paramref name="objectNumber"/>, /ID) and the encryption dictionary.</summary>
    public static (string Trailer, string Dictionary) Encrypt(int objectNumber, int permissions, string userPassword = "")
    {
        byte[] pad = Convert.FromHexString("28BF4E5E4E758A4164004E56FFFA01082E2E00B6D0683E802F0CA9FE6453697A");
        var owner = Enumerable.Repeat((byte)0x41, 32).ToArray();
        var id = Convert.FromHexString("00112233445566778899AABBCCDDEEFF");
        var key = MD5.HashData([.. Encoding.Latin1.GetBytes(userPassword).Concat(pad).Take(32), .. owner, .. BitConverter.GetBytes(permissions), .. id]);
        for (var i = 0; i < 50; i++)
            key = MD5.HashData(key);
        var user = MD5.HashData([.. pad, .. id]);
        for (var i = 0; i < 20; i++)
            user = Rc4(key.Select(b => (byte)(b ^ i)).ToArray(), user);
        return ($"/Encrypt {objectNumber} 0 R /ID [<{Convert.ToHexString(id)}> <{Convert.ToHexString(id)}>]",
            $"<< /Filter /Standard /V 2 /R 3 /Length 128 /O <{Convert.ToHexString(owner)}> /U <{Convert.ToHexString(user)}{new string('0', 32)}> /P {permissions} >>");
    }

    private static byte[] Rc4(byte[] key, byte[] data)
    {
        var s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + key[i % key.Length]) & 255;
            (s[i], s[j]) = (s[j], s[i]);
        }
        var output = new byte[data.Length];
        for (int k = 0, i = 0, j = 0; k < data.Length; k++)
        {
            i = (i + 1) & 255;
            j = (j + s[i]) & 255;
            (s[i], s[j]) = (s[j], s[i]);
            output[k] = (byte)(data[k] ^ s[(s[i] + s[j]) & 255]);
        }
        return output;
    }
}
