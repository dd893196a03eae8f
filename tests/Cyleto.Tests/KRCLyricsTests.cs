/*
 * Builds a KRC lyric file in memory and checks that KRCLyrics decodes it into LRC lines. It also
 * checks that plain text saved as .krc is rejected. MakeKrc writes a four-byte krc1 header, then
 * zlib data XORed with the 16-byte key repeated. Each test uses a uniquely named temp file and
 * deletes it in finally.
 */
using Cyleto.MoBo.CodeSupplier;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Cyleto.Tests
{
    public class KRCLyricsTests
    {
        private static readonly byte[] Key = { 64, 71, 97, 119, 94, 50, 116, 71, 81, 54, 49, 45, 206, 210, 110, 105 };

        // "krc1" + zlib 压缩后异或的数据
        private static byte[] MakeKrc(string text)
        {
            byte[] payload = Encoding.UTF8.GetBytes(text);
            MemoryStream ms = new MemoryStream();
            // Disposing the deflater flushes the last compressed block and the checksum into ms;
            // ToArray still works on the closed MemoryStream.
            using (DeflaterOutputStream z = new DeflaterOutputStream(ms))
            {
                z.Write(payload, 0, payload.Length);
            }
            payload = ms.ToArray();
            byte[] file = new byte[4 + payload.Length];
            Encoding.ASCII.GetBytes("krc1").CopyTo(file, 0);
            for (int i = 0; i < payload.Length; i++)
            {
                // The key repeats every 16 bytes, so payload index 16 is XORed with Key[0] again.
                file[4 + i] = (byte)(payload[i] ^ Key[i % Key.Length]);
            }
            return file;
        }

        [Fact]
        public void LoadFromFile_KrcFile_SavesLrcLines()
        {
            string krc = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".krc");
            string lrc = Path.ChangeExtension(krc, ".lrc");
            try
            {
                File.WriteAllBytes(krc, MakeKrc("[ti:晴天]\r\n[ar:周杰伦]\r\n"
                    + "[1230,3000]<0,500,0>故事<500,500,0>的小黄花\r\n"
                    + "[65432,2000]<0,1000,0>Hello <1000,1000,0>world\r\n"));

                KRCLyrics lyrics = new KRCLyrics().LoadFromFile(krc, null);
                lyrics.SaveToFileLRC(lrc);

                // [start,duration] values in milliseconds become mm:ss.xx, so 65432 ms gives
                // 01:05.43 and 1230 ms gives 00:01.23. The per-word <...> tags are dropped and
                // their words joined.
                Assert.Equal(new[] { "[ti:晴天]", "[ar:周杰伦]", "[00:01.23]故事的小黄花", "[01:05.43]Hello world" },
                    File.ReadAllLines(lrc, Encoding.UTF8));
            }
            finally
            {
                File.Delete(krc);
                File.Delete(lrc);
            }
        }

        [Fact]
        public void LoadFromFile_PlainLrcText_ThrowsHeaderChecksumIllegal()
        {
            string krc = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".krc");
            try
            {
                File.WriteAllText(krc, "[ti:plain]\r\n[00:01.00]not compressed\r\n", new UTF8Encoding(false));

                Exception ex = Assert.ThrowsAny<Exception>(() => new KRCLyrics().LoadFromFile(krc, null));
                // The message must match exactly, because ThrowsAny accepts any exception type.
                Assert.Equal("Header checksum illegal", ex.Message);
            }
            finally
            {
                File.Delete(krc);
            }
        }
    }
}
