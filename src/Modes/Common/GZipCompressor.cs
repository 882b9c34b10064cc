/*
 * Compresses and restores whole byte arrays in memory using the GZip format.
 */
using System.IO;
using System.IO.Compression;

namespace Modes.Common
{
    /// <summary>
    /// Сжатие массивов байт форматом GZip.
    /// </summary>
    public static class GZipCompressor
    {
        public static byte[] Compress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                // leaveOpen keeps output usable after the GZip stream is disposed. Disposing it
                // writes the final block before ToArray reads the result.
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // The whole stream is decompressed into memory; input that is not valid GZip
                // throws.
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
