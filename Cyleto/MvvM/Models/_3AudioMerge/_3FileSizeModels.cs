/*
 * Row for the merge screen that sizes output by a desired file size. It pairs the format, its size
 * and a target size with a bit rate kept as text; SizeValue can only be set inside this assembly.
 */
namespace Cyleto.MvvM.Models._3AudioMerge
{
    public class _3FileSizeModels
    {
        public _3FileSizeModels()
        {
        }
        public GlobalComboBox OutFormat { get; set; }
        public string Suffix { get; set; }
        public long Size { get; set; }
        public string SizeValue { get;internal set; }
        public double DesiredSize { get; set; }
        public string DesiredBitRate { get; set; }
        /// <summary>
        /// 给makeVideo使用的
        /// </summary>
        public double SliderValue { get; set; }
        /// <summary>
        /// 给makeVideo使用的
        /// </summary>
        public string NumberTbxValue { get; set; }
    }
}
