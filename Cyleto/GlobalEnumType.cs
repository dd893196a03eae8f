/*
 * 各页面的模块、模式和状态枚举。状态枚举的第一个值是还没有开始的行显示的状态。
 */
namespace Cyleto
{
    /// <summary>
    /// 主界面当前的功能页
    /// </summary>
    public enum ModuleStateType
    {
        /// <summary>
        /// Members take the implicit values 0 to 5 in declaration order, so inserting or reordering
        /// one shifts the numbers of every member after it.
        /// </summary>
        AudioConversion,
        AudioCombined,
        AudioCompression,
        AudioSegmentation,
        VideoToAudio,
        LyricsConversion
    }

    /// <summary>
    /// 音频压缩方式：0 为按压缩比（-q:a）
    /// </summary>
    public enum AudioMergeModelType
    {
        CompressionRatioModel = 0,
        FileSizeModel = 1,
        BitRate = 2
    }

    public enum AudioMergeStateType
    {
        /// <summary>
        /// Finished is 2 and stopped is 4 here, the same layout as AudioSegmentationStateType, and
        /// 解析失败 = 5 in both enums.
        /// </summary>
        未压缩 = 0,
        开始压缩 = 1,
        完成压缩 = 2,
        压缩失败 = 3,
        停止压缩 = 4,
        解析失败 = 5
    }

    /// <summary>
    /// 分割方式：平均分割、按时长分割
    /// </summary>
    public enum AudioSegmentationType
    {
        RespectiveScoresModel = 0,
        TimeDivision = 1
    }

    public enum AudioSegmentationStateType
    {
        未分割 = 0,
        开始分割 = 1,
        完成分割 = 2,
        分割失败 = 3,
        停止分割 = 4,
        解析失败 = 5
    }

    public enum LyricsConversionStateType
    {
        未转换 = 0,
        开始转换 = 1,
        /// <summary>
        /// Here stopped is 2 and finished is 3, the reverse of the compression and segmentation
        /// enums, so states can't be matched across these enums by number.
        /// </summary>
        停止转换 = 2,
        转换完成 = 3,
        转换失败 = 4
    }
}
