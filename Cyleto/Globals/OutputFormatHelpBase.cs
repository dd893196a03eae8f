/*
 * 一行文件的输出设置：格式、采样率、比特率、声道、音量和保存文件夹。
 */
namespace Cyleto.Globals
{
    /// <summary>
    /// Holds one row's output choices as combo-box entries plus a plain volume number; it only
    /// stores what the constructor or the public setters give it and checks nothing.
    /// </summary>
    public class OutputFormatHelpBase
    {
        public OutputFormatHelpBase(GlobalComboBox cbxDCGSItem, GlobalComboBox cbxCYLItem, GlobalComboBox cbxZLItem, GlobalComboBox cbxSDItem, double volume, GlobalComboBox cmbSaveSelectItem)
        {
            // Each argument is assigned unchanged to the property of the same role, in parameter
            // order; a null selection is stored as null.
            CbxDCGSItem = cbxDCGSItem;
            CbxCYLItem = cbxCYLItem;
            CbxZLItem = cbxZLItem;
            CbxSDItem = cbxSDItem;
            // Volume is the only setting not wrapped in a GlobalComboBox, so it is kept as a bare
            // number.
            Volume = volume;
            CmbSaveSelectItem = cmbSaveSelectItem;
        }

        /// <summary>
        /// 输出格式
        /// </summary>
        public GlobalComboBox CbxDCGSItem { get; set; }
        /// <summary>
        /// 采样率
        /// </summary>
        public GlobalComboBox CbxCYLItem { get; set; }
        /// <summary>
        /// 比特率
        /// </summary>
        public GlobalComboBox CbxZLItem { get; set; }
        /// <summary>
        /// 声道
        /// </summary>
        public GlobalComboBox CbxSDItem { get; set; }
        /// <summary>
        /// 音量（100为原音量）
        /// </summary>
        public double Volume { get; set; }
        /// <summary>
        /// 保存文件夹
        /// </summary>
        public GlobalComboBox CmbSaveSelectItem { get; set; }
    }
}
