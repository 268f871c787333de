using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// The resources are hidden from readers by a cipher that is not part of these scripts, so Decrypt
/// refuses; UnzipIfNeeded inflates gzip data.
/// </summary>
public class ResCrypt
{
    public static void Decrypt(ref byte[] bytes)
    {
        throw new NotSupportedException("resource cipher not available");
    }

    public static void UnzipIfNeeded(ref byte[] bytes)
    {
        // gzip data starts with 0x1f 0x8b.
        if (bytes != null && bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
        {
            using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                bytes = output.ToArray();
            }
        }
    }
}
