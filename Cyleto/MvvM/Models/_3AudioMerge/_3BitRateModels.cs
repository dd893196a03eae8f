/*
 * Row for the merge screen that sizes output by bit rate; SizeValue can only be set inside this
 * assembly.
 */
namespace Cyleto.MvvM.Models._3AudioMerge
{
    public class _3BitRateModels
    {
        public _3BitRateModels()
        {

        }
        public GlobalComboBox OutFormat { get; set; }
        public string Suffix { get; set; }
        public long Size { get; set; }
        public string SizeValue { get;internal set; }
        public int BitRate { get; set; }
    }
}
