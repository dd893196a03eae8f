/*
 * Tests three shared rules. Audio settings are corrected to an allowed combination, durations and
 * file sizes are turned into text, and output file names are numbered past files that already
 * exist.
 */
using System;
using System.IO;
using Cyleto;
using Cyleto.MvvM.Models;
using Xunit;

namespace Cyleto.Tests
{
    /// <summary>
    /// 各页面共用的规则：格式参数修正、时长/大小文字、输出文件不覆盖
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Format matching ignores case and a leading dot, as the .MP3 row shows; an unknown format
        /// or bitrate leaves all three values unchanged.
        /// </summary>
        [Theory]
        // 完全匹配：原样保留
        [InlineData("mp3", 44100, 2, 192, 44100, 2, 192)]
        // 比特率只在8000的行：采样率改成8000，声道取该行最后一个
        [InlineData(".MP3", 44100, 2, 8, 8000, 1, 8)]
        // 表中没有的格式：原样返回
        [InlineData("wav", 96000, 6, 0, 96000, 6, 0)]
        // 比特率在所有行都没有：原样返回
        [InlineData("aac", 44100, 2, 999, 44100, 2, 999)]
        public void ValidateAndFixConfig_FixesToAllowedCombination(string format, int rate, int channels, int bitrate, int expectedRate, int expectedChannels, int expectedBitrate)
        {
            AudioConfigValidatorHelpBase.ValidateAndFixConfig(format, rate, channels, bitrate, out ConfigOptionItemModels config);

            Assert.Equal((expectedRate, expectedChannels, expectedBitrate), (config.SampleRate, config.Channels, config.BitRates));
        }

        [Fact]
        public void Duration_and_size_text()
        {
            Assert.Equal("03:05", GlobalFormatHelperBase.GetDurationString(new TimeSpan(0, 3, 5)));
            // Hours appear only once the span reaches one hour.
            Assert.Equal("01:02:03", GlobalFormatHelperBase.GetDurationString(new TimeSpan(1, 2, 3)));
            // Replace lets the check pass whatever the culture's decimal separator; 1536 bytes is
            // 1.5 × 1024.
            Assert.Equal("1.5 KB", GlobalFormatHelperBase.GetFileSizeString(1536).Replace(',', '.'));
            Assert.Equal("512 B", GlobalFormatHelperBase.GetFileSizeString(512));
        }

        [Fact]
        public void ReFileName_never_overwrites_an_output()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string path = Path.Combine(folder, "song.mp3");
                Assert.Equal(path, FileHelpBase.ReFileName(path));
                File.WriteAllText(path, "");
                File.WriteAllText(Path.Combine(folder, "song (1).mp3"), "");
                // With song.mp3 and song (1).mp3 taken, the next free name is song (2).mp3; before
                // any file exists, the path comes back unchanged.
                Assert.Equal(Path.Combine(folder, "song (2).mp3"), FileHelpBase.ReFileName(path));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
