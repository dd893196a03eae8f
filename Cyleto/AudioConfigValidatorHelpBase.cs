/*
 * Corrects sample rate, channel count and bitrate for an output format against a fixed table of
 * allowed combinations. The table maps a lowercase extension to rows, and each row pairs one
 * sample rate with the channel counts and bitrates allowed at that rate. ValidateAndFixConfig
 * first looks for a row that matches all three values. Failing that, it takes the first row that
 * lists the bitrate and fills in the rate and channels from that row. Otherwise it returns the
 * input unchanged. It always returns true, so a caller sees a correction only by comparing the
 * returned model with what it passed.
 */
using Cyleto.MvvM.Models;
using System.Collections.Generic;
using System.Linq;

namespace Cyleto
{
    public class AudioConfigValidatorHelpBase
    {
        /// <summary>
        /// Keys are lowercase with no dot, which matches how the format argument is normalised. One
        /// rate can appear in several rows with different channel sets: mp3 at 44100 allows 40 kbps
        /// for mono, but the stereo row starts at 48. Every bitrate list for au holds only 0, so an
        /// au value matches exactly only with bitrate 0.
        /// </summary>
        private static readonly Dictionary<string, List<ConfigOptionModels>> formatConfigs = new Dictionary<string, List<ConfigOptionModels>>
        {
            {
                "mp3", new List<ConfigOptionModels>
                {
                    new ConfigOptionModels(8000, new List<int> { 1 }, new List<int> { 8, 16, 24 }),
                    new ConfigOptionModels(11025, new List<int> { 1, 2 }, new List<int> { 16,24, 32, 40, 48, 56, 64 }),
                    new ConfigOptionModels(12000, new List<int> { 1, 2 }, new List<int> { 16,24, 32, 40, 48, 56, 64 }),
                    new ConfigOptionModels(16000, new List<int> { 1, 2 }, new List<int> { 32, 48, 64 }),
                    new ConfigOptionModels(22050, new List<int> { 1, 2 }, new List<int> { 40, 48, 56, 64,80, 96, 112, 128, 144, 160 }),
                    new ConfigOptionModels(24000, new List<int> { 1, 2 }, new List<int> { 48, 56, 64,80, 96, 112, 128, 144, 160 }),
                    new ConfigOptionModels(32000, new List<int> { 1, 2 }, new List<int> { 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 192, 224, 256, 320 }),
                    new ConfigOptionModels(44100, new List<int> { 1 }, new List<int> { 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 192, 224, 256, 320 }),
                    new ConfigOptionModels(44100, new List<int> { 2 }, new List<int> { 48, 56, 64, 80, 96, 112, 128, 144, 160, 192, 224, 256, 320 }),
                    new ConfigOptionModels(48000, new List<int> { 1, 2 }, new List<int> { 48, 56, 64, 80, 96, 112, 128, 144, 160, 192, 224, 256, 320 })
                }
            },
            {
                "au", new List<ConfigOptionModels>
                {
                    new ConfigOptionModels(8000, new List<int> { 1 }, new List<int> { 0 }),
                    new ConfigOptionModels(11025, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(12000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(16000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(22050, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(24000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(32000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(44100, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(48000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(88200, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(96000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(176400, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(192000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(352800, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 }),
                    new ConfigOptionModels(384000, new List<int> { 2, 3, 4, 5, 6, 7, 8 }, new List<int> { 0 })
                }
            },
            {
                "mp2", new List<ConfigOptionModels>{
                    new ConfigOptionModels(16000, new List<int> { 1, 2 }, new List<int> { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }),
                    new ConfigOptionModels(22050, new List<int> { 1, 2 }, new List<int> { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }),
                    new ConfigOptionModels(24000, new List<int> { 1, 2 }, new List<int> { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }),
                    new ConfigOptionModels(32000, new List<int> { 1,2 }, new List<int> { 160,192, 224, 256, 320}),
                    new ConfigOptionModels(44100, new List<int> { 1,2 }, new List<int> { 192, 224, 256, 320 }),
                    new ConfigOptionModels(48000, new List<int> { 1,2 }, new List<int> { 192, 224, 256, 320 })
                }
            },
            {
                "m4a", new List<ConfigOptionModels>{
                    new ConfigOptionModels(16000, new List<int> { 1 }, new List<int> {8, 16, 24,32, 40, 48, 56, 64, 80 }),
                    new ConfigOptionModels(22050, new List<int> { 1, 2 }, new List<int> {16, 24, 32,40, 48, 56, 64, 80, 96, 112 }),
                    new ConfigOptionModels(24000, new List<int> { 1, 2 }, new List<int> {16, 24, 32,40, 48, 56, 64, 80, 96, 112 }),
                    new ConfigOptionModels(32000, new List<int> { 1,2 }, new List<int> {16, 24, 32,40, 48, 56, 64, 80, 96, 112, 128, 144 }),
                    new ConfigOptionModels(44100, new List<int> { 1,2 }, new List<int> {24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 192 }),
                    new ConfigOptionModels(48000, new List<int> { 1,2 }, new List<int> {16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }),
                    new ConfigOptionModels(88200, new List<int> { 1,2 }, new List<int> {32, 40,  48, 56, 64, 80, 96, 112, 128, 144, 160,192,224 }),
                    new ConfigOptionModels(88200, new List<int> { 1,2 }, new List<int> {32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160,192,224 }),
                    new ConfigOptionModels(96000, new List<int> { 1,2 }, new List<int> {32, 40,  48, 56, 64, 80, 96, 112, 128, 144, 160,192,224,256,320 })
                }
            },
            {
                "m4r", new List<ConfigOptionModels>{
                    new ConfigOptionModels(16000, new List<int> { 1,2 }, new List<int> {8, 16, 24,32, 40, 48, 56, 64, 80 }),
                    new ConfigOptionModels(22050, new List<int> { 1, 2 }, new List<int> {16, 24, 32,40, 48, 56, 64, 80, 96, 112 }),
                    new ConfigOptionModels(24000, new List<int> { 1, 2 }, new List<int> {16, 24, 32,40, 48, 56, 64, 80, 96, 112 }),
                    new ConfigOptionModels(32000, new List<int> { 1,2 }, new List<int> {16, 24, 32,40, 48, 56, 64, 80, 96, 112, 128, 144 }),
                    new ConfigOptionModels(44100, new List<int> { 1,2 }, new List<int> {24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 192 }),
                    new ConfigOptionModels(48000, new List<int> { 1,2 }, new List<int> {16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }),
                    new ConfigOptionModels(88200, new List<int> { 1,2 }, new List<int> {32, 40,  48, 56, 64, 80, 96, 112, 128, 144, 160,192,224 }),
                    new ConfigOptionModels(88200, new List<int> { 1,2 }, new List<int> {32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160,192,224 }),
                    new ConfigOptionModels(96000, new List<int> { 1,2 }, new List<int> {32, 40,  48, 56, 64, 80, 96, 112, 128, 144, 160,192,224,256,320 })
                }
            },
            {
                "aac", new List<ConfigOptionModels>
                {
                    new ConfigOptionModels(8000, new List<int> { 1 }, new List<int> { 12, 16, 24 }),
                    new ConfigOptionModels(16000, new List<int> { 1 }, new List<int> {  32, 48, 64 }),
                    new ConfigOptionModels(16000, new List<int> { 2 }, new List<int> {  32, 48, 64 }),
                    new ConfigOptionModels(44100, new List<int> { 2 }, new List<int> { 128,192,256 }),
                    new ConfigOptionModels(48000, new List<int> { 2 }, new List<int> { 192, 256, 320 })
                }
            }
        };

        /// <summary>
        /// 格式参数不匹配自动修正
        /// </summary>
        /// <param name="format"></param>
        /// <param name="sampleRate"></param>
        /// <param name="channels"></param>
        /// <param name="bitrate"></param>
        /// <param name="itemModels"></param>
        /// <returns></returns>
        public static bool ValidateAndFixConfig(string format, int sampleRate, int channels, int bitrate, out ConfigOptionItemModels itemModels)
        {
            itemModels = null;
            // A null format throws here. TrimStart removes every leading dot, so ".MP3", "..mp3"
            // and "mp3" all become "mp3".
            format = format.TrimStart('.').ToLower();
			// Formats missing from the table, e.g. "wav", come back with the three inputs as
			// given.
			if (!formatConfigs.ContainsKey(format))
			{
				itemModels = new ConfigOptionItemModels(sampleRate, channels, bitrate);
				return true;
			}
			var configs = formatConfigs[format];
             
            // 尝试找到完全匹配的配置
            var exactMatch = configs.Where(w => w.SampleRate == sampleRate && w.Channels.Contains(channels) && w.BitRates.Contains(bitrate)).LastOrDefault();

            if (exactMatch != null)
            {
                // 如果找到完全匹配的配置，则修正
                itemModels = new ConfigOptionItemModels(
                    exactMatch.SampleRate,
                    exactMatch.Channels.Where(w => w == channels).FirstOrDefault(),
                    exactMatch.BitRates.Where(w => w == bitrate).FirstOrDefault()
                );
                return true;
            }

            // 如果没有完全匹配，循环查找一个符合条件的配置
            var validConfig = configs.Where(w => w.BitRates.Contains(bitrate))
                                     .FirstOrDefault();

            if (validConfig != null)
            {
                // FirstOrDefault yields 0 when the channel count is absent, and the row's last
                // channel count is used instead; in the example above 2 is not in {1}, so the
                // result is 8000 Hz, mono, 24 kbps.
                var fixedChannels = validConfig.Channels.Where(w => w == channels).FirstOrDefault() == 0 ? validConfig.Channels.Last() : channels;
                // The row was chosen because it lists the bitrate, so the input bitrate is kept.
                // The Last() branch runs only for a bitrate of 0: au with 44100 Hz, 1 channel and
                // 0 picks the 8000 row and yields 8000, 1, 0.
                itemModels = new ConfigOptionItemModels(
                    validConfig.SampleRate, fixedChannels,
                    validConfig.BitRates.Where(w => w == bitrate).FirstOrDefault() == 0 ? validConfig.BitRates.Last() : bitrate);
            }
            else
            {
                // 如果没有找到一个符合条件的配置，则初始化为传入的默认配置
                itemModels = new ConfigOptionItemModels(sampleRate, channels, bitrate);
            }
            return true;
        }
    }
}
