/*
 * 酷狗 KRC 歌词读取与 LRC 保存。
 * KRC 文件 = 4 字节文件头 "krc1" + 用 16 字节密钥逐字节异或过的 zlib 压缩数据，解压后是 UTF-8 文本：
 * 标签行 [ti:..] [ar:..] [al:..] [by:..] [offset:..] [language:..] 等，
 * 歌词行 [行开始毫秒,行时长毫秒]<字偏移,字时长,0>字<...>字...。
 * LoadFromFile 读文件、跳过文件头、解密、解压、解析；SaveToFileLRC 按 [mm:ss.xx]文本 写出 LRC。
 * 文件头不做校验：数据不是 zlib 时（如改名为 .krc 的 LRC 文本），SharpZipLib 抛出消息为 "Header checksum illegal" 的异常，这里不捕获也不包装，
 * 歌词转换页面靠这条消息把文件当作"未压缩"原样复制。
 */
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Cyleto.MoBo.CodeSupplier
{
    /// <summary>
    /// KRC 歌词文件（读取 KRC，保存为 LRC）。
    /// </summary>
    public class KRCLyrics
    {
        /// <summary>
        /// KRC 文件头（"krc1"）的字节数，读取时跳过。
        /// </summary>
        private const int KrcHeaderLength = 4;

        /// <summary>
        /// KRC 格式使用的异或密钥。
        /// </summary>
        private static readonly byte[] KrcKey = { 64, 71, 97, 119, 94, 50, 116, 71, 81, 54, 49, 45, 206, 210, 110, 105 };

        /// <summary>
        /// 写入 LRC 的标签及其顺序（只写文件里有的）。
        /// </summary>
        private static readonly string[] LrcTagNames = { "ti", "ar", "al", "by", "offset" };

        // 标签行：[名字:值]
        private static readonly Regex TagRegex = new Regex(@"^\[([A-Za-z]+):(.*)\]$");

        // 歌词行：[开始毫秒,时长毫秒]内容
        private static readonly Regex LineRegex = new Regex(@"^\[(\d+),(\d+)\](.*)$");

        // 逐字时间：<偏移,时长,0>
        private static readonly Regex WordTimeRegex = new Regex(@"<\d+,\d+,\d+>");

        /// <summary>
        /// 标签（名字小写 → 值）。
        /// </summary>
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

        /// <summary>
        /// 歌词行（开始毫秒，文本）。
        /// </summary>
        private readonly List<KeyValuePair<long, string>> _lines = new List<KeyValuePair<long, string>>();

        /// <summary>
        /// 从 KRC 文件加载歌词。
        /// <para>解密后的数据不是 zlib 时抛出 SharpZipLib 的 "Header checksum illegal" 异常（页面会原样复制文件）。</para>
        /// <para>取消时不抛异常，停止解析并返回 null，由页面随后检查令牌按"取消"处理。</para>
        /// </summary>
        /// <param name="path">KRC 文件路径</param>
        /// <param name="cts">取消令牌源，可以为 null</param>
        /// <returns>加载好的歌词（就是本对象）；取消时返回 null</returns>
        public KRCLyrics LoadFromFile(string path, CancellationTokenSource cts)
        {
            _tags.Clear();
            _lines.Clear();

            if (IsCancelled(cts))
            {
                return null;
            }

            byte[] data = File.ReadAllBytes(path);

            // 跳过 4 字节文件头后逐字节异或解密
            byte[] masked = new byte[data.Length - KrcHeaderLength];
            for (int i = 0; i < masked.Length; i++)
            {
                masked[i] = (byte)(data[i + KrcHeaderLength] ^ KrcKey[i % KrcKey.Length]);
            }

            // zlib 解压；不是 zlib 数据时 SharpZipLib 抛出 "Header checksum illegal"，不捕获
            string text;
            using (MemoryStream input = new MemoryStream(masked))
            using (InflaterInputStream inflater = new InflaterInputStream(input))
            using (MemoryStream output = new MemoryStream())
            {
                inflater.CopyTo(output);
                text = Encoding.UTF8.GetString(output.ToArray());
            }

            // 逐行解析，行与行之间检查取消
            foreach (string rawLine in text.Split('\n'))
            {
                if (IsCancelled(cts))
                {
                    return null;
                }

                string line = rawLine.Trim().TrimStart('\uFEFF');
                Match lineMatch = LineRegex.Match(line);
                if (lineMatch.Success)
                {
                    // 去掉逐字时间，把字拼成整行文本
                    string lineText = WordTimeRegex.Replace(lineMatch.Groups[3].Value, string.Empty);
                    _lines.Add(new KeyValuePair<long, string>(long.Parse(lineMatch.Groups[1].Value), lineText));
                    continue;
                }

                Match tagMatch = TagRegex.Match(line);
                if (tagMatch.Success)
                {
                    _tags[tagMatch.Groups[1].Value.ToLowerInvariant()] = tagMatch.Groups[2].Value;
                }
            }

            return this;
        }

        /// <summary>
        /// 保存为 LRC 文件（UTF-8，无 BOM）：先写标签，再写 [mm:ss.xx]文本 的歌词行。
        /// </summary>
        /// <param name="path">LRC 文件路径</param>
        public void SaveToFileLRC(string path)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string name in LrcTagNames)
            {
                if (_tags.TryGetValue(name, out string value))
                {
                    sb.Append($"[{name}:{value}]\r\n");
                }
            }

            foreach (KeyValuePair<long, string> line in _lines)
            {
                sb.Append($"{FormatLrcTime(line.Key)}{line.Value}\r\n");
            }

            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// 毫秒转 LRC 时间标签 [mm:ss.xx]。
        /// </summary>
        private static string FormatLrcTime(long ms)
        {
            long minutes = ms / 60000;
            long seconds = ms / 1000 % 60;
            long hundredths = ms % 1000 / 10;
            return $"[{minutes:00}:{seconds:00}.{hundredths:00}]";
        }

        /// <summary>
        /// 是否已请求取消（cts 为 null 时视为未取消）。
        /// </summary>
        private static bool IsCancelled(CancellationTokenSource cts)
        {
            return cts != null && cts.IsCancellationRequested;
        }
    }
}
