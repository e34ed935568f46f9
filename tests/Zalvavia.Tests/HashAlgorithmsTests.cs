/*
 * Checks each exposed hash algorithm against a fixed lower-case hex digest of the three bytes
 * "abc", once from a byte array and once from a file path. In the file test a writer keeps the
 * file open with shared read-write access, so hashing by path must open a file another handle
 * still holds.
 */
using System.Text;
using Zalvavia.Cryptography;

namespace Zalvavia.Tests;

public class HashAlgorithmsTests
{
    /// <summary>
    /// Any name other than the first three maps to SM3, so a misspelled name in test data falls
    /// through to SM3.
    /// </summary>
    private static IHashAlgorithm Algorithm(string name) => name switch
    {
        "MD5" => HashAlgorithms.MD5,
        "SHA1" => HashAlgorithms.SHA1,
        "SHA256" => HashAlgorithms.SHA256,
        _ => HashAlgorithms.SM3
    };

    [Theory]
    [InlineData("MD5", "900150983cd24fb0d6963f7d28e17f72")]
    [InlineData("SHA1", "a9993e364706816aba3e25717850c26c9cd0d89d")]
    [InlineData("SHA256", "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
    [InlineData("SM3", "66c7f0f462eeedd9d1f2d46bdc10e4e24167c4875cf2f7a2297da02b8f4ba8e0")]
    public void ComputeHashString_of_abc_gives_the_standard_lower_case_hex(string name, string expected)
    {
        Assert.Equal(expected, Algorithm(name).ComputeHashString(Encoding.ASCII.GetBytes("abc")));
    }

    [Theory]
    [InlineData("MD5", "900150983cd24fb0d6963f7d28e17f72")]
    [InlineData("SM3", "66c7f0f462eeedd9d1f2d46bdc10e4e24167c4875cf2f7a2297da02b8f4ba8e0")]
    public void ComputeHashString_of_a_file_hashes_its_content_while_another_writer_holds_it(string name, string expected)
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            using var writer = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite);
            writer.Write(Encoding.ASCII.GetBytes("abc"));
            // Flush puts the three bytes on disk before hashing, because the writer stays open
            // until the end of the try block and is disposed before the finally deletes the file.
            writer.Flush();

            Assert.Equal(expected, Algorithm(name).ComputeHashString(path));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
