/*
 * Dialog that edits one merge item's output settings. Set_3AudioMergeItemVM loads the item's
 * source size, saved mode, saved values and format into the controls. The user then picks a format
 * and either a target size or a preset bitrate. The slider is a fraction from 0.1 to 1 of the
 * source size and writes the MB text box, which clamps itself to Minimum and Maxnum. Save runs
 * SetAudioMergeItem, which writes the format and mode back into the item and builds a size or
 * bitrate settings object for OnSaveSetChange. Start runs SetAudioMergeItem as well and hands
 * the same settings object to OnConversionChange, and both buttons close the dialog with
 * DialogResult true.
 */
using Cyleto.MvvM.Models._3AudioMerge;
using Cyleto.MvvM.VM._3AudioMerge;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Cyleto.MvvM.View._3AudioMergeView
{
    /// <summary>
    /// _3AudioMergeViewSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class _3AudioMergeViewSetWindow : Window
    {
        //暂时存放参数
        public double Minimum { get; set; }
        /// <summary>
        /// Minimum and Maxnum bound the target size in MB: Set_3AudioMergeItemVM sets them to 10%
        /// and 100% of the source size, and numberTbx_TextChanged clamps typed values into this
        /// range.
        /// </summary>
        public double Maxnum { get; set; }
        /// <summary>
        /// Preset bitrate in kbps, taken by RadKbps_Checked from the Uid of the checked preset
        /// button; only the bitrate branch of SetAudioMergeItem reads it.
        /// </summary>
        public int BitRate { get; set; }
        //待修改的VM
        private _3AudioMergeItemVM SourceVM;
        //设置参数界面，保存设置和开始处理后触发的事件
        public event Action<object> OnSaveSetChange;
        /// <summary>
        /// Raised by the start button with the same settings object as OnSaveSetChange (the
        /// settings are written before the item starts).
        /// </summary>
        public event Action<object> OnConversionChange;
        /// <summary>
        /// 构造参数，准备界面中所需的文字内容也在此初始化。
        /// </summary>
        public _3AudioMergeViewSetWindow()
        {
            InitializeComponent();
            //输出格式设置
            CbxDCGS.ItemsSource = AudioFormatHelpBase.DCGS2Array;
            // Index 1 is only a starting default; Set_3AudioMergeItemVM later replaces it with the
            // item's saved format.
            CbxDCGS.SelectedIndex = 1;
            //绑定界面自动居中
            this.Loaded += _3AudioMergeViewSetWindow_Loaded;

        }
        #region 界面的一些初始设置

        /// <summary>
        /// 绑定界面自动居中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _3AudioMergeViewSetWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Centering waits for Loaded, so it runs after the window has been created and sized.
            Win32_WindowHandle.CenterWindowToTarget(this, 0);
        }

        /// <summary>
        /// 标题栏的鼠标事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With WindowStyle None there is no system title bar, so this border drags the
                // window; DragMove throws InvalidOperationException when the left button is not
                // down (for example on a right click), and that is swallowed here.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 保存按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSaveSet_Click(object sender, RoutedEventArgs e)
        {
            //设置参数，SetAudioMergeItem()返回ALLModelType数据给VM保存
            var mergeItem = SetAudioMergeItem();

            //触发事件让VM再传递出去
            if (OnSaveSetChange != null)
            {
                OnSaveSetChange(mergeItem);
            }

            // Setting DialogResult closes the window and makes ShowDialog return true; the
            // settings have already been handed out through the event.
            this.DialogResult = true;
        }
        /// <summary>
        /// 开始合并按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnConversion_Click(object sender, RoutedEventArgs e)
        {
            //先保存设置再触发事件，开始压缩使用界面上的参数
            var mergeItem = SetAudioMergeItem();
            if (OnConversionChange != null)
            {
                OnConversionChange(mergeItem);
            }
            this.DialogResult = true;
        }
        #endregion
        #region 选择模式后的界面效果
        /// <summary>
        /// 按文件大小合并模式，界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadFileSizeModels_Checked(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the layout space of the hidden controls; 300
            // matches the window's initial height in XAML.
            tbkFileSize1.Visibility = Visibility.Visible;
            slider.Visibility = Visibility.Visible;
            numberTbx.Visibility = Visibility.Visible;
            tbkFileSize2.Visibility = Visibility.Visible;
            tbkBitRateModels.Visibility = Visibility.Hidden;
            UfgBitRateModels.Visibility = Visibility.Hidden;
            this.Height = 300;
        }
        /// <summary>
        /// 按比特率合并模式，界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadBitRateModels_Checked(object sender, RoutedEventArgs e)
        {
            tbkFileSize1.Visibility = Visibility.Hidden;
            slider.Visibility = Visibility.Hidden;
            numberTbx.Visibility = Visibility.Hidden;
            tbkFileSize2.Visibility = Visibility.Hidden;
            tbkBitRateModels.Visibility = Visibility.Visible;
            UfgBitRateModels.Visibility = Visibility.Visible;
            // The taller height makes room for the row of preset bitrate buttons.
            this.Height = 360;
        }
        #endregion
        #region moveover popup
        /// <summary>
        /// Shared by the icon and popup handlers so the popup can stay open while the pointer moves
        /// from the icon into the popup.
        /// </summary>
        private bool _isHoveringOverPopup = false;
        private void GridExclamationMark_MouseEnter(object sender, MouseEventArgs e)
        {
            _isHoveringOverPopup = true;
            Popupformat.IsOpen = true;
        }

        private void GridExclamationMark_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the icon clears the flag; after a 300 ms wait on a pool thread, the popup is
            // closed only if the pointer has not entered the icon or the popup again by then.
            _isHoveringOverPopup = false;
            Task.Factory.StartNew(() => System.Threading.Thread.Sleep(300)).ContinueWith((_ =>
            {
                // The continuation runs off the UI thread, so IsOpen is set through the
                // Dispatcher.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!_isHoveringOverPopup)
                    {
                        Popupformat.IsOpen = false;
                    }
                }), null);
            }));
        }

        private void Popupformat_MouseEnter(object sender, MouseEventArgs e)
        {
            _isHoveringOverPopup = true;
        }

        private void Popupformat_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup clears the flag first; entering the popup again within the 300 ms
            // sets it back and keeps the popup open.
            _isHoveringOverPopup = false;
            Task.Factory.StartNew(() => System.Threading.Thread.Sleep(300)).ContinueWith((_ =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!_isHoveringOverPopup)
                    {
                        Popupformat.IsOpen = false;
                    }
                }), null);
            }));
        }
        #endregion
        /// <summary>
        /// 输出格式改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxDCGS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// 设置文件大小比率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // SourceVM is null until Set_3AudioMergeItemVM runs, and the slider's XAML value can
            // raise this event during InitializeComponent, so no update happens then.
            if (SourceVM != null)
            {
                // The slider value is a fraction of the source size, and dividing by 1024 twice
                // gives the MB shown beside the box: 20,971,520 × 0.5 = 10,485,760, shown as
                // 10.00.
                var sizeInMB = SourceVM.Size * e.NewValue;
                sizeInMB = sizeInMB / 1024 / 1024;
                // Writing Text raises numberTbx_TextChanged, which clamps the value.
                numberTbx.Text = sizeInMB.ToString("F2");
            }
        }
        /// <summary>
        /// 设置文件大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numberTbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            // SourceVM is null until Set_3AudioMergeItemVM has set the bounds. Empty or
            // unfinished text (e.g. while the user clears the box) is left alone instead of
            // throwing out of the handler.
            if (SourceVM == null || !double.TryParse(numberTbx.Text, out double value))
            {
                return;
            }
            try
            {
                // An out-of-range value is replaced with the nearer bound, and writing Text
                // re-enters this handler once with the in-range value. For example, with Minimum
                // 5.00, typing 3 turns the text into 5.00. The slider is not moved to match.
                if (value < this.Minimum)
                {
                    numberTbx.Text = this.Minimum.ToString("f2");
                }
                else if (value > this.Maxnum)
                {
                    numberTbx.Text = this.Maxnum.ToString("f2");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region 暂存在界面中的数据处理
        /// <summary>
        /// 设置获取传入VM,使界面加载就显示保存过的参数
        /// </summary>
        /// <param name="itemVM"></param>
        public void Set_3AudioMergeItemVM(_3AudioMergeItemVM itemVM)
        {
            // Without an item the window closes and SourceVM stays null.
            if (itemVM == null)
            {
                this.Close();
                return;
            }
            // Kept for slider_ValueChanged and SetAudioMergeItem, which both read its Size.
            SourceVM = itemVM;
            //文件信息
            runSuffix.Text = Path.GetExtension(itemVM.FileName).Trim('.').ToUpper();
            runSize.Text = itemVM.SizeValue;

            //设置选中时的模式
            var minimumMB = this.SourceVM.Size * 0.1;
            // The range is in MB, from 10% of the source up to the whole source: a 52,428,800-byte
            // source gives 5.00 to 50.00.
            minimumMB = minimumMB / 1024 / 1024;
            Minimum = minimumMB;
            Maxnum = this.SourceVM.Size / 1024d / 1024d;
            // The box gets whole-number bounds that enclose the exact range: 5.0 gives 5, and 50.0
            // gives 51.
            numberTbx.Minimum = (int)minimumMB;
            numberTbx.Maxnum = (int)Maxnum + 1;
            switch (itemVM.ModelType)
            {
                // The enum's zero value falls through to file-size mode, so an item with no saved
                // mode opens there; because both labels compile, the zero value differs from
                // FileSizeModel.
                case default(AudioMergeModelType):
                case AudioMergeModelType.FileSizeModel:
                    // Pre-checking the 128 preset raises RadKbps_Checked, so BitRate is 128 if the
                    // user later switches to bitrate mode without picking a preset.
                    this.RadKbps.IsChecked = true;
                    // Checking the mode button raises its Checked handler, which shows the size
                    // controls and sets the height.
                    this.RadFileSizeModels.IsChecked = true;
                    if (itemVM.FileSizeTypeItem != null)
                    {
                        // Setting the slider raises slider_ValueChanged, which rewrites the text
                        // box; the saved text is written after it, so the saved value is the one
                        // that stays.
                        slider.Value = (double)itemVM.FileSizeTypeItem?.SliderValue;
                        numberTbx.Text = itemVM.FileSizeTypeItem?.NumberTbxValue;
                    }
                    else
                    {
                        // With nothing saved, both controls start at the 10% minimum.
                        slider.Value = 0.1;
                        numberTbx.Text = Minimum.ToString("F2");
                    }
                    break;
                case AudioMergeModelType.BitRate:
                    //默认设置
                    slider.Value = 0.1;
                    numberTbx.Text = Minimum.ToString("F2");
                    RadBitRateModels.IsChecked = true;
                    //读取预设情况
                    if (itemVM.BitRateTypeItem != null)
                    {
                        // Presets are matched by comparing each button's Uid with the saved
                        // bitrate as text, and checking the match raises RadKbps_Checked and sets
                        // BitRate. With no match, no preset is checked and BitRate keeps its
                        // current value.
                        foreach (var child in UfgBitRateModels.Children)
                        {
                            RadioButton radioButton = child as RadioButton;
                            if (radioButton != null)
                            {
                                if (radioButton.Uid.ToString() == itemVM.BitRateTypeItem.BitRate.ToString())
                                {
                                    radioButton.IsChecked = true;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            // Runs after the mode switch and replaces the constructor's index-1 default with the
            // saved format; OutputFormatItem must be non-null here.
            CbxDCGS.SelectedItem = itemVM.OutputFormatItem.CbxDCGSItem;
        }

        /// <summary>
        /// 将参数设置传出去
        /// </summary>
        public object SetAudioMergeItem()
        {
            //AudioMergeModelType传入的返回对象
            object returnObject = null;

            //修改带输出VM的参数
            SourceVM.OutputFormatItem.CbxDCGSItem = this.CbxDCGS.SelectedItem as GlobalComboBox;
            // Any state other than the file-size button being checked counts as bitrate mode, so
            // CompressionRatioModel is never chosen here, and that case returns null.
            SourceVM.ModelType = RadFileSizeModels.IsChecked.GetValueOrDefault() ? AudioMergeModelType.FileSizeModel : AudioMergeModelType.BitRate;
            //优化调整，分离开处理，存储不同的数据
            switch (SourceVM.ModelType)
            {
                //存储的是预期大小
                case AudioMergeModelType.FileSizeModel:
                    //返回按大小合并的模式参数
                    _3FileSizeModels _3FileSize = new _3FileSizeModels();

                    _3FileSize.OutFormat = this.CbxDCGS.SelectedItem as GlobalComboBox;              
                     // DesiredSize is the slider fraction of Size, in the same units as Size; the
                     // typed MB value is not used here and is only kept as NumberTbxValue.
                     double desiredSize = SourceVM.Size * slider.Value;
                    _3FileSize.DesiredSize = desiredSize;
                    var seconds = SourceVM.Duration.TotalSeconds;
                    // Bytes times 8, over seconds, over 1000 gives kbps, truncated: 5,242,880
                    // bytes over 300 s is 41,943,040 / 300 / 1000 ≈ 139.8, stored as "139".
                    var kbps = desiredSize * 8 / seconds /1000;
                    _3FileSize.DesiredBitRate = ((int)kbps).ToString();
                    // SliderValue and NumberTbxValue are what Set_3AudioMergeItemVM restores when
                    // the window is opened again for this item.
                    _3FileSize.SliderValue = slider.Value;
                    _3FileSize.NumberTbxValue = numberTbx.Text;                

                    returnObject = _3FileSize;
                    break;
                //存储的是预设的比特率大小
                case AudioMergeModelType.BitRate:
                    // BitRate is whatever the last checked preset set, or 0 if no preset was ever
                    // checked.
                    returnObject = new _3BitRateModels() { BitRate = this.BitRate, OutFormat = this.CbxDCGS.SelectedItem as GlobalComboBox };
                    break;
                //保留接口
                case AudioMergeModelType.CompressionRatioModel:
                    break;
                default:
                    break;
            }
            return returnObject;
        }
        #endregion
        /// <summary>
        /// 获取比特率数值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadKbps_Checked(object sender, RoutedEventArgs e)
        {
            // Each preset button keeps its kbps value in Uid; a Uid that is not an integer leaves
            // BitRate unchanged.
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                int kbps;
                if (int.TryParse(radioButton.Uid.ToString(), out kbps))
                {
                    BitRate = kbps;
                }
            }
        }
    }
}
