/*
 * 视频转音频页：音频转换页的控件（_1AudioConversionViewUC）配上视频文件的通配符列表
 * AudioFormatHelpBase.FilterItem。行、转换队列（FfmpegTaskManager1）和设置、标签窗口都与音频转换页共用；
 * 音频由 FfmpegHelpBase.ExtractAndConvertAudioAiff（-vn）从视频中取出，再编码成选择的格式。
 * 两页都收到 FfmpegHelpBase 的静态事件，各自只处理自己列表中的行。
 */
using System.Windows.Controls;

namespace Cyleto.MvvM.View
{
    /// <summary>
    /// _5VideoToAudioUC.xaml 的交互逻辑
    /// </summary>
    public partial class _5VideoToAudioUC : UserControl
    {
        public _5VideoToAudioUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MainWindow 拖入的视频文件
        /// </summary>
        public void AddFile(string[] fileArray)
        {
            ConversionUC.AddFile(fileArray);
        }

        /// <summary>
        /// MainWindow 拖入的文件夹
        /// </summary>
        public void AddFolder(string folderPath)
        {
            ConversionUC.AddFolder(folderPath);
        }
    }
}
