/*
 * Two immutable records pairing a sample rate with channel and bit-rate values. Each is set once
 * in its constructor and exposed through getter-only properties.
 */
namespace Cyleto.MvvM.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Describes every allowed choice for one sample rate; the lists are stored as given and are
    /// not copied.
    /// </summary>
    public class ConfigOptionModels
    {
        public int SampleRate { get; }
        public List<int> Channels { get; }
        public List<int> BitRates { get; }

        /// <summary>
        /// 构造器1
        /// </summary>
        /// <param name="sampleRate">采样率</param>
        /// <param name="channels">声道</param>
        /// <param name="bitRates">比特率</param>
        public ConfigOptionModels(int sampleRate, List<int> channels, List<int> bitRates)
        {
            this.SampleRate = sampleRate;
            this.Channels = channels;
            this.BitRates = bitRates;
        }
    }

    /// <summary>
    /// Holds one concrete pick: a single channel value and a single bit rate for a sample rate.
    /// </summary>
    public class ConfigOptionItemModels
    {
        public int SampleRate { get; }
        public int Channels { get; }
        public int BitRates { get; }

        /// <summary>
        /// 构造器2
        /// </summary>
        /// <param name="sampleRate">采样率</param>
        /// <param name="channels">声道</param>
        /// <param name="bitRates">比特率</param>
        public ConfigOptionItemModels(int sampleRate, int channels, int bitRates)
        {
            this.SampleRate = sampleRate;
            this.Channels = channels;
            this.BitRates = bitRates;
        }
    }
}
