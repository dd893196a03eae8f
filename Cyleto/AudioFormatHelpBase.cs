/*
 * 各页面共用的格式列表和文件类型判断：输出格式（Contents 显示名，Note 格式），
 * 每种格式可选的采样率、声道、比特率（Contents 为 "-1" 表示与源文件相同，Note 为显示文字），
 * 输入文件的通配符列表，以及添加文件前的解码（silk 先解码成 mp3）。
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Cyleto
{
    /// <summary>
    /// Output format lists and per-format option tables live in static fields shared by every
    /// caller, and each format takes its list position as its numeric id. GetDCGSArray looks a
    /// format up by its index in DCGSArray, builds the sample rate, channel and bitrate lists for
    /// it once, and caches them under that index. IsValidAudioFile checks each dropped path through
    /// IsValidAudioFiles against a semicolon-separated wildcard list. GetDecodedFilePath returns
    /// the path later steps should read, and for silk input that is the decoder's output instead of
    /// the original.
    /// </summary>
    public static class AudioFormatHelpBase
    {
        /// <summary>
        /// 可以添加的音频文件
        /// </summary>
        public static string AudioConversionFile = "*.mp3;*.wav;*.flac;*.aac;*.m4a;*.ogg;*.wma;*.aiff;*.aif;*.au;*.ac3;*.mp2;*.m4r;*.amr;*.ape;*.opus;*.silk;*.slk";
        /// <summary>
        /// 可以添加的视频文件
        /// </summary>
        public static string FilterItem = "*.mp4;*.avi;*.mkv;*.mov;*.wmv;*.flv;*.rmvb;*.rm;*.3gp;*.mpg;*.mpeg;*.m4v;*.webm;*.ts;*.vob";
        /// <summary>
        /// 可以添加的歌词文件
        /// </summary>
        public static string LyricsFilterItem = "*.krc";
        /// <summary>
        /// 压缩时可以保持原后缀的格式
        /// </summary>
        public static string OutAudioMergeFileFilter = "*.mp3;*.wav;*.flac;*.aac;*.m4a;*.ogg;*.aiff;*.au;*.ac3;*.mp2;*.m4r;*.amr";

        /// <summary>
        /// 歌词输出格式
        /// </summary>
        public static List<GlobalComboBox> OutLyricsFileFilterArray = new List<GlobalComboBox>()
        {
            new GlobalComboBox(0, "LRC", "LRC"),
        };

        /// <summary>
        /// 音频转换的输出格式
        /// </summary>
        public static List<GlobalComboBox> DCGSArray = new[] { "MP3", "WAV", "FLAC", "AAC", "M4A", "OGG", "AIFF", "AU", "AC3", "MP2", "M4R", "AMR" }
            .Select((w, i) => new GlobalComboBox(i, w, w)).ToList();
        /// <summary>
        /// 压缩、分割的输出格式（有损格式，默认第二项MP3）
        /// </summary>
        public static List<GlobalComboBox> DCGS2Array = new[] { "WAV", "MP3", "AAC", "M4A", "OGG", "AC3", "MP2", "FLAC" }
            .Select((w, i) => new GlobalComboBox(i, w, w)).ToList();

        /// <summary>
        /// Shared by every format except AMR, which gets only 8000.
        /// </summary>
        private static readonly int[] SampleRates = { 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
        /// <summary>
        /// Formats with no entry here, such as WAV, FLAC, AIFF and AU, get a bitrate list holding
        /// only the "same as source" entry. OGG values are shown as quality levels ("质量 6"), and
        /// AMR values are shown divided by 100, so 1220 reads "12.20 kbps".
        /// </summary>
        private static readonly Dictionary<string, int[]> BitRates = new Dictionary<string, int[]>()
        {
            { "MP3", new[] { 64, 96, 128, 160, 192, 256, 320 } },
            { "AAC", new[] { 64, 96, 128, 192, 256, 320 } },
            { "M4A", new[] { 64, 96, 128, 160, 192 } },
            { "M4R", new[] { 64, 96, 128, 160, 192 } },
            { "AC3", new[] { 96, 128, 192, 256, 320 } },
            { "MP2", new[] { 96, 128, 192, 256, 320 } },
            { "OGG", new[] { 2, 4, 6, 8, 10 } },
            { "AMR", new[] { 475, 515, 590, 670, 740, 795, 1020, 1220 } },
        };
        /// <summary>
        /// Filled lazily by GetDCGSArray and never cleared, so each index keeps the same three list
        /// objects for the life of the process.
        /// </summary>
        private static readonly Dictionary<int, List<GlobalComboBox>[]> DCGSOptions = new Dictionary<int, List<GlobalComboBox>[]>();

        /// <summary>
        /// 输出格式对应的采样率、声道、比特率选项；同一格式每次返回同一组列表，界面按引用选中
        /// </summary>
        public static void GetDCGSArray(int index, out List<GlobalComboBox> cylArray, out List<GlobalComboBox> sdArray, out List<GlobalComboBox> zlArray)
        {
            if (!DCGSOptions.TryGetValue(index, out var options))
            {
                // An index outside DCGSArray gives an empty format name. That falls through to the
                // full sample rate table, mono and stereo, and a bitrate list with only the "same
                // as source" entry, and the result is still cached under that index.
                string format = index >= 0 && index < DCGSArray.Count ? DCGSArray[index].Note : "";
                int[] rates = format == "AMR" ? new[] { 8000 } : SampleRates;
                int[] channels = format == "AMR" ? new[] { 1 } : new[] { 1, 2 };
                // TryGetValue leaves bitrates null for a format with no entry, and the ?? below
                // turns that into an empty array.
                BitRates.TryGetValue(format, out int[] bitrates);
                // Prepend puts the "same as source" entry first in each list, so position 0 is
                // always that entry. For MP3 (index 0) this gives 8 sample rate items, 3 channel
                // items and 8 bitrate items.
                options = new[]
                {
                    rates.Select(w => new GlobalComboBox(w, w.ToString(), w + " Hz")).Prepend(new GlobalComboBox(-1, "-1", "与源文件相同")).ToList(),
                    channels.Select(w => new GlobalComboBox(w, w.ToString(), w == 1 ? "单声道" : "双声道")).Prepend(new GlobalComboBox(-1, "-1", "与源文件相同")).ToList(),
                    (bitrates ?? new int[0]).Select(w => new GlobalComboBox(w, w.ToString(), format == "OGG" ? "质量 " + w : format == "AMR" ? (w / 100.0).ToString("f2") + " kbps" : w + " kbps")).Prepend(new GlobalComboBox(-1, "-1", "与源文件相同")).ToList(),
                };
                DCGSOptions[index] = options;
            }
            // Callers get the cached list objects themselves, not copies, so a change made to one
            // is seen by every later caller for that index.
            cylArray = options[0];
            sdArray = options[1];
            zlArray = options[2];
        }

        /// <summary>
        /// 拖入的文件是否全部符合通配符列表
        /// </summary>
        public static bool IsValidAudioFile(DragEventArgs e, string filter)
        {
            // Drops that carry no file list, such as dragged text, are rejected before any
            // extension check.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return false;
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // One file with an unlisted extension rejects the whole drop, and a null or empty file
            // array also returns false.
            return files != null && files.Length > 0 && files.All(w => IsValidAudioFiles(Path.GetExtension(w), filter));
        }

        /// <summary>
        /// 后缀（如 .mp3）是否在通配符列表中
        /// </summary>
        public static bool IsValidAudioFiles(string extension, string filter)
        {
            if (string.IsNullOrWhiteSpace(extension)) return false;
            // Only the extension is lowercased, so ".MP3" becomes "*.mp3" and matches, but the
            // filter entries are compared as written and must be whole entries. For example,
            // ".aif" matches in AudioConversionFile but not in OutAudioMergeFileFilter, which
            // lists only "*.aiff".
            return filter.Split(';').Contains("*" + extension.ToLower());
        }

        /// <summary>
        /// 返回用于解析和转换的文件路径；silk 格式先解码成 mp3（special 为 true）。返回空表示文件不能添加。
        /// </summary>
        public static string GetDecodedFilePath(string path, out bool special)
        {
            // Set first so every early return leaves special defined as not decoded.
            special = false;
            // A missing file returns the same empty string as a failed decode.
            if (!File.Exists(path)) return string.Empty;
            string extension = Path.GetExtension(path).ToLower();
            if (extension == ".silk" || extension == ".slk")
            {
                // Set before decoding, so special stays true even when decoding fails and the
                // method returns empty.
                special = true;
                try
                {
                    // A null from the decoder is also mapped to empty, so callers need to test
                    // only for an empty string.
                    return SilkDecoderHelpBase.DecodeSilkToMp3(path) ?? string.Empty;
                }
                catch (Exception ex)
                {
                    LogHelpBase.LogException(ex, "error_log");
                    return string.Empty;
                }
            }
            // Any other existing file is returned unchanged, whatever its extension; extension
            // checks are done by the wildcard helpers, not here.
            return path;
        }
    }
}
