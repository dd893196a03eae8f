/*
 * 音频转换页：文件通过选择、文件夹或拖入加入，解析后成为 VM.Obc 中的行；每行有自己的输出设置
 * （设置窗口 SetWindow）和标签（AudioInformationWindow），新行取页面上的输出格式和保存路径。
 * 行可以单独用“转换”勾选框开始和停止，也可以用开始按钮成批转换；转换交给 FfmpegTaskManager1：
 * 先转成 .aiff（按行的音量，0-50），再由 FfmpegHelpBase.ExtractAndConvertAudio 编码（50-100）。
 * 结果由 FfmpegHelpBase 的静态事件回到这里，只处理本页 VM 中的行。
 * 视频转音频页（_5VideoToAudioUC）使用同一个控件，只把 FileFilter 换成视频文件的通配符列表。
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cyleto.Globals;
using Cyleto.MvvM.Models;
using Cyleto.MvvM.VM._1AudioConversion;

namespace Cyleto.MvvM.View
{
    /// <summary>
    /// _1AudioConversionViewUC.xaml 的交互逻辑
    /// </summary>
    public partial class _1AudioConversionViewUC : UserControl
    {
        /// <summary>
        /// Created in the constructor and used both as the DataContext and as the list's source, so
        /// the grid and every handler read the same Obc.
        /// </summary>
        private _1AudioConversionVM VM;
        /// <summary>
        /// 成批转换进行中；此时勾选行的“转换”不另开任务
        /// </summary>
        public bool IsConverted { get; private set; }
        /// <summary>
        /// 可以添加的文件通配符列表（以 ; 分隔）：音频转换为 AudioConversionFile，视频转音频为 FilterItem
        /// </summary>
        public string FileFilter { get; set; } = AudioFormatHelpBase.AudioConversionFile;
        /// <summary>
        /// 文件类别名称，用于选择框和提示文字：音频 / 视频
        /// </summary>
        public string FileKind { get; set; } = "音频";
        /// <summary>
        /// 本轮转换最后一个成功的输出文件，全部结束后在 NormalUserWindow 中显示
        /// </summary>
        private string lastOutFilePath;

        public _1AudioConversionViewUC()
        {
            InitializeComponent();
            this.VM = new _1AudioConversionVM();
            this.DataContext = VM;
            // 新行的输出格式
            CbxDCGS.ItemsSource = AudioFormatHelpBase.DCGSArray;
            // Entry 0 is the format that new rows get unless the user picks another one; AddFile
            // reads the selection when it starts.
            CbxDCGS.SelectedIndex = 0;
            // 文件保存路径
            CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
            // The first save-path entry is the default. SelectFileShow and the open-file button
            // also fall back to it.
            CmbSaveSelect.SelectedIndex = 0;
            this.listview.ItemsSource = VM.Obc;
            this.EmptyStateuc.Visibility = Visibility.Visible;
            // Keeps the empty-state layer and the start button's count in step with every add,
            // remove and clear.
            VM.Obc.CollectionChanged += Obc_CollectionChanged;
            // 静态事件，音频转换页和视频转音频页都会收到，各自只处理自己的行
            FfmpegHelpBase.OnCancelTheTaskChanged += FfmpegHelpBase_OnCancelTheTaskChanged;
            FfmpegHelpBase.OnErrorChanged += FfmpegHelpBase_OnErrorChanged;
            // The three static subscriptions are made once for each page instance, so every page
            // receives every raised result.
            FfmpegHelpBase.OnSuccessChanged += FfmpegHelpBase_OnSuccessChanged;
        }

        #region 转换结果
        /// <summary>
        /// 一行转换成功：显示“打开”，记一次试用，最后一个结束时解锁页面并弹出 NormalUserWindow
        /// </summary>
        private void FfmpegHelpBase_OnSuccessChanged(_1AudioConversionItemVM obj)
        {
            // Marshals onto the UI thread because the handler changes bound properties and page
            // controls; BeginInvoke queues the work without blocking the caller.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Rows of the other page, and rows removed after they started, are not in this VM
                // and are ignored.
                if (VM.GetObcHashCode(obj.HashCode) == null) return;
                // The open button appears only when the run left a non-blank output path.
                obj.FileItemVis = string.IsNullOrWhiteSpace(obj.OutFilePath) ? Visibility.Collapsed : Visibility.Visible;
                obj.SwitchingStateEnum = SwitchingStateType.解析完成;
                obj.Progress = 100;
                // The state is changed before the box is unticked, so the Unchecked handler sees a
                // finished row and cancels nothing.
                obj.IsChecked = false;
                // Kept so that the end-of-round dialog can show the latest successful output.
                lastOutFilePath = obj.OutFilePath;
                try
                {
                    // Called once for each successful row; any exception is logged, so the rest of
                    // the handler, including the end-of-round check, still runs.
                    FreeTimesHelperBase.SetFreeTimesData(null);
                }
                catch (Exception ex)
                {
                    LogHelpBase.LogException(ex, "error_log");
                }
                CheckConversionEnd();
            }));
        }

        /// <summary>
        /// 一行转换失败：特殊格式（如 silk）为 解析失败，其它为 转换失败
        /// </summary>
        private void FfmpegHelpBase_OnErrorChanged(_1AudioConversionItemVM obj)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (VM.GetObcHashCode(obj.HashCode) == null) return;
                obj.ErrorVis = Visibility.Visible;
                if (obj.SpecialFormat)
                {
                    obj.SwitchingStateEnum = SwitchingStateType.解析失败;
                    obj.Progress = 100;
                    obj.FileItemVis = Visibility.Visible;
                }
                else
                {
                    obj.SwitchingStateEnum = SwitchingStateType.转换失败;
                    obj.Progress = 0;
                }
                // As on success, the state has already left 开始转换 here, so unticking does not
                // cancel anything.
                obj.IsChecked = false;
                CheckConversionEnd();
            }));
        }

        /// <summary>
        /// 一行被停止
        /// </summary>
        private void FfmpegHelpBase_OnCancelTheTaskChanged(_1AudioConversionItemVM obj)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (VM.GetObcHashCode(obj.HashCode) == null) return;
                // The used source is dropped; StartItem creates a new one for the next run.
                obj.Cts = null;
                obj.SwitchingStateEnum = SwitchingStateType.停止转换;
                obj.Progress = 0;
                // The open button shows only if the cancelled row still has a non-blank output
                // path.
                obj.FileItemVis = string.IsNullOrWhiteSpace(obj.OutFilePath) ? Visibility.Collapsed : Visibility.Visible;
                obj.IsChecked = false;
                CheckConversionEnd();
            }));
        }

        /// <summary>
        /// 本页没有排队或运行中的行时结束本轮：解锁开始按钮，有输出时弹出 NormalUserWindow
        /// </summary>
        private void CheckConversionEnd()
        {
            // The handlers above move their row out of 开始转换 before calling this, so the row that
            // just finished never keeps the round open.
            if (VM.Obc.Any(w => w.SwitchingStateEnum == SwitchingStateType.开始转换))
            {
                return;
            }
            // Clearing IsConverted lets single-row ticks start tasks again; the batch button is
            // re-enabled at the same time.
            IsConverted = false;
            BtnConversion.IsEnabled = true;
            // Taking the path and resetting the field means each round shows the dialog at most
            // once, and a round with no success shows none, for example when every row failed or
            // was stopped.
            string outputPathFileName = lastOutFilePath;
            lastOutFilePath = null;
            if (string.IsNullOrWhiteSpace(outputPathFileName))
            {
                return;
            }
            // The mask stays up while the dialog is open; either of the dialog's two events, or a
            // result other than true, hides it again.
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            // 转换后跳出广告弹窗
            StaticForm.NormalUserWindow normalUserWindow = new StaticForm.NormalUserWindow(outputPathFileName, false);
            try
            {
                // Assigning Owner can throw, for example if the main window has not been shown;
                // the dialog then opens without an owner.
                normalUserWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            normalUserWindow.OnCloseVIPChanged += new System.Action(() => { MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed); });
            normalUserWindow.OnOpenVIPChanged += new System.Action(() => { MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed); });
            if (normalUserWindow.ShowDialog() != true)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            }
        }
        #endregion

        /// <summary>
        /// 列表为空时显示提示层；开始按钮显示选中的行数
        /// </summary>
        private void Obc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Invoke keeps the update synchronous and on the UI thread, whichever thread changed
            // the collection.
            this.Dispatcher.Invoke(() =>
            {
                this.EmptyStateuc.Visibility = VM.Obc?.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                SetBtnConversionContent();
            });
        }

        private void SetBtnConversionContent()
        {
            // Counts the ticked rows: 3 ticked rows give "开始转换(3)", and none give plain "开始转换".
            int count = VM.Obc.Count(w => w.IsSelect);
            BtnConversion.Content = count <= 0 ? "开始转换" : $"开始转换({count})";
        }

        #region 拖入
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // The effect is Copy only when IsValidAudioFile accepts the drag; an exception
                // leaves the effect unchanged.
                e.Effects = AudioFormatHelpBase.IsValidAudioFile(e, FileFilter) ? DragDropEffects.Copy : DragDropEffects.None;
            }
            catch { }
        }

        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = AudioFormatHelpBase.IsValidAudioFile(e, FileFilter) ? DragDropEffects.Copy : DragDropEffects.None;
            }
            catch { }
        }

        /// <summary>
        /// 全部符合 FileFilter 的文件交给 AddFile，否则把第一个路径当文件夹交给 AddFolder
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var fileArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                // An empty drop, or one that carries no files, is ignored before the event is
                // marked handled.
                if (fileArray == null || fileArray.Length == 0)
                {
                    return;
                }
                e.Handled = true;
                // Valid drops are added as files; otherwise only the first path is tried as a
                // folder, so dropping two folders adds only the first one.
                if (AudioFormatHelpBase.IsValidAudioFile(e, FileFilter))
                {
                    AddFile(fileArray);
                }
                else if (Directory.Exists(fileArray[0]))
                {
                    AddFolder(fileArray[0]);
                }
            }
            catch { }
        }
        #endregion

        #region 列表
        private void listview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnWidths();
        }

        /// <summary>
        /// 文件名列占其它列剩下的宽度，最小 125
        /// </summary>
        private void AdjustColumnWidths()
        {
            double occupiedWidth = 0;
            // Sums the actual widths of the other columns; a column whose Width is 0 or Auto (NaN,
            // which fails > 0) is left out.
            foreach (GridViewColumn column in ((GridView)listview.View).Columns)
            {
                if (column != TitleColumn && column.Width > 0)
                {
                    occupiedWidth += column.ActualWidth;
                }
            }
            // The title column takes whatever is left, with a minimum of 125. With an 800-wide
            // list and 500 taken it gets 300; with 720 taken it gets 125.
            TitleColumn.Width = Math.Max(listview.ActualWidth - occupiedWidth, 125);
        }

        private void Cbxlistview_Checked(object sender, RoutedEventArgs e)
        {
            // The header box ticks or unticks every row and then refreshes the count on the start
            // button.
            VM.SetObcIsSelect(true);
            SetBtnConversionContent();
        }

        private void Cbxlistview_Unchecked(object sender, RoutedEventArgs e)
        {
            VM.SetObcIsSelect(false);
            SetBtnConversionContent();
        }

        private void CbxIsSelect_Checked(object sender, RoutedEventArgs e)
        {
            // A row's own select box only changes the count shown on the start button.
            SetBtnConversionContent();
        }

        private void CbxIsSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            SetBtnConversionContent();
        }
        #endregion

        #region 单行操作
        /// <summary>
        /// 勾选一行的“转换”：成批转换中或该行已在转换时不处理，否则过试用限制后开始
        /// </summary>
        private void CbxConversion_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // The box's Uid holds the row's HashCode; a blank Uid, or a key that is not in this
            // VM, ends the handler.
            if (checkBox == null || string.IsNullOrWhiteSpace(checkBox.Uid)) return;
            var tempHashCodeItem = VM.GetObcHashCode(checkBox.Uid);
            if (tempHashCodeItem == null) return;
            // 成批转换把 IsChecked 设为 true 时也会进来
            if (IsConverted || tempHashCodeItem.SwitchingStateEnum == SwitchingStateType.开始转换)
            {
                return;
            }
            // Rows that are not yet running reach this point; StartOneItem may still untick the
            // box if the folder check or the trial gate refuses.
            StartOneItem(tempHashCodeItem);
        }

        /// <summary>
        /// 取消勾选一行的“转换”：该行在排队或转换中则停止它（结果由取消事件回来）
        /// </summary>
        private void CbxConversion_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null || string.IsNullOrWhiteSpace(checkBox.Uid)) return;
            var tempHashCodeItem = VM.GetObcHashCode(checkBox.Uid);
            // Only a queued or converting row is cancelled; the cancel handler later resets its
            // state and progress.
            if (tempHashCodeItem?.SwitchingStateEnum == SwitchingStateType.开始转换)
            {
                tempHashCodeItem.Cts?.Cancel();
            }
        }

        /// <summary>
        /// 单行开始：检查保存文件夹，非会员过试用限制（同音频分割页），然后交给 FfmpegTaskManager1
        /// </summary>
        private void StartOneItem(_1AudioConversionItemVM tempHashCodeItem)
        {
            // Cancelling the folder prompt unticks the box and stops; the row keeps its old state.
            if (!SelectFileShow(new[] { tempHashCodeItem }))
            {
                tempHashCodeItem.IsChecked = false;
                return;
            }
            // Registered users (isreg 1) start rows without limits; everyone else goes through the
            // trial gate below.
            if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                // With 3 or more trial uses already counted, the user can only choose VIP or back
                // out; the row is marked 试用已满 either way.
                if (AssemblyInfoHelpBase.FreeTimesNumBer >= 3)
                {
                    // 次数超出3个
                    // 切换到VIP页面弹窗
                    bool isVIPCheck = false;
                    StaticForm.NoVIPWindow noVIPWindow = new("再想想");
                    try
                    {
                        noVIPWindow.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    noVIPWindow.VIPChangeEven += new System.Action(() => { isVIPCheck = true; });
                    noVIPWindow.ShowDialog();
                    // Choosing VIP leaves the mask up for the VIP flow; backing out hides it.
                    if (!isVIPCheck)
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }
                    tempHashCodeItem.SwitchingStateEnum = SwitchingStateType.试用已满;
                    // The state change comes first, so the Unchecked handler finds no running row
                    // to cancel.
                    tempHashCodeItem.IsChecked = false;
                    return;
                }
                bool isVIP = false;
                bool TempIsVIPOpen = false;
                StaticForm.NoVIPWindow noVIPWindow2 = new("继续试用");
                try
                {
                    noVIPWindow2.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                noVIPWindow2.ContinueChangeEven += new System.Action(() => { TempIsVIPOpen = true; });
                noVIPWindow2.VIPChangeEven += new System.Action(() => { isVIP = true; });
                // ShowDialog blocks, so when it returns the two flags show which event fired
                // before the dialog closed.
                noVIPWindow2.ShowDialog();
                // 选择开通VIP：不转换，遮罩留给VIP流程
                if (isVIP)
                {
                    tempHashCodeItem.IsChecked = false;
                    return;
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                // Closing the dialog without choosing continue or VIP unticks the row without
                // starting it.
                if (!TempIsVIPOpen)
                {
                    tempHashCodeItem.IsChecked = false;
                    return;
                }
                // Each accepted trial start adds one, so after three single-row starts the next
                // request hits the limit above.
                AssemblyInfoHelpBase.FreeTimesNumBer += 1;
            }
            StartItem(tempHashCodeItem);
        }

        /// <summary>
        /// 一行进入转换队列：状态 开始转换（排队中也是），新的 Cts，锁住开始按钮
        /// </summary>
        private void StartItem(_1AudioConversionItemVM tempHashCodeItem)
        {
            // Results of an earlier run are cleared first, so the error mark, file button and
            // progress reflect only this run.
            tempHashCodeItem.ErrorVis = Visibility.Collapsed;
            tempHashCodeItem.FileItemVis = Visibility.Collapsed;
            tempHashCodeItem.OutFilePath = null;
            tempHashCodeItem.Progress = 0;
            // Each run gets a new source, because a source cancelled last time stays cancelled.
            tempHashCodeItem.Cts = new();
            // 状态先于 IsChecked 设置，这样 CbxConversion_Checked 不会再开一个任务
            tempHashCodeItem.SwitchingStateEnum = SwitchingStateType.开始转换;
            tempHashCodeItem.IsChecked = true;
            // The batch button stays disabled until CheckConversionEnd finds no row in 开始转换.
            BtnConversion.IsEnabled = false;
            // The task manager receives the row, VM.SetProgressValue for progress, and the page's
            // error and cancel handlers; success comes back through the static OnSuccessChanged
            // event.
            FfmpegTaskManager1.Start(tempHashCodeItem, VM.SetProgressValue, FfmpegHelpBase_OnErrorChanged, FfmpegHelpBase_OnCancelTheTaskChanged);
        }

        /// <summary>
        /// 打开行的输出文件；没有时打开保存路径列表第一项的文件夹
        /// </summary>
        private void BtnOpenFileItem_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem != null && !string.IsNullOrWhiteSpace(buttonItem.Uid))
            {
                var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
                // Opens the row's output if there is one; a blank path or a missing row falls back
                // to the Note of the first saved folder.
                if (!string.IsNullOrWhiteSpace(tempHashCodeItem?.OutFilePath))
                {
                    FileHelpBase.OpenFolderProcessStart(tempHashCodeItem?.OutFilePath);
                }
                else
                {
                    FileHelpBase.OpenFolderProcessStart(AssemblyInfoHelpBase.SaveFilePathArray[0]?.Note);
                }
            }
        }

        /// <summary>
        /// 行的输出设置：SetWindow 直接改行的 OutputFormatItem；“转换”按钮随后开始这一行
        /// </summary>
        private void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem == null || string.IsNullOrWhiteSpace(buttonItem.Uid)) return;
            var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
            if (tempHashCodeItem == null) return;
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            bool isConversion = false;
            _1AudioConversionView.SetWindow setWindow = new();
            try
            {
                setWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            // SetWindow starts from the row's current output settings.
            setWindow.SetCbxFormat(tempHashCodeItem.OutputFormatItem);
            // Save only replaces the row's settings; Conversion replaces them and asks for the row
            // to start once the dialog closes.
            setWindow.OnSaveSetChange += new Action<OutputFormatHelpBase>(s => { tempHashCodeItem.SetOutputFormatItem(s); });
            setWindow.OnConversionChange += new Action<OutputFormatHelpBase>(s => { tempHashCodeItem.SetOutputFormatItem(s); isConversion = true; });
            setWindow.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            // The start waits until ShowDialog has returned and the mask is hidden. It is skipped
            // during a batch, or if the row is already queued or converting.
            if (isConversion && !IsConverted && tempHashCodeItem.SwitchingStateEnum != SwitchingStateType.开始转换)
            {
                StartOneItem(tempHashCodeItem);
            }
        }

        /// <summary>
        /// 编辑标签：保存只改这一行，应用到全部改本页所有行
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem == null || string.IsNullOrWhiteSpace(buttonItem.Uid)) return;
            var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
            if (tempHashCodeItem == null) return;
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            // The dialog receives the row's own model, but it raises a newly built model, so the
            // row changes only through the handlers below.
            _1AudioConversionView.AudioInformationWindow audioInformationWindow = new(tempHashCodeItem.AudioInformationItem);
            try
            {
                audioInformationWindow.Owner = Application.Current.MainWindow;
            }
            catch { }
            audioInformationWindow.OnAppliedToAllChanged += new Action<AudioFileInformationModels>((AudioFileInformationModels s) =>
            {
                // Apply to all gives every row on this page, not only the ticked ones, its own
                // copy of the same five tags.
                foreach (var item in VM.Obc)
                {
                    item.SetAudioInformationItem(s.Title, s.Artist, s.Album, s.Year, s.Genre);
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            });
            audioInformationWindow.OnSaveChanged += new Action<AudioFileInformationModels>((AudioFileInformationModels s) =>
            {
                tempHashCodeItem.SetAudioInformationItem(s.Title, s.Artist, s.Album, s.Year, s.Genre);
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            });
            // Both handlers hide the mask before the dialog closes with true; the ✕ button closes
            // with a non-true result, which is handled here.
            if (!audioInformationWindow.ShowDialog().GetValueOrDefault())
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// 移除一行；正在转换的行先停止
        /// </summary>
        private void BtnRemoved_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem == null || string.IsNullOrWhiteSpace(buttonItem.Uid)) return;
            var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
            if (tempHashCodeItem == null) return;
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            // The confirm dialog is given this row's original path.
            StaticForm.RemovedFileWindow removedFileWindow = new(tempHashCodeItem.FilePath);
            try
            {
                removedFileWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            if (removedFileWindow.ShowDialog() == true)
            {
                // Removal goes through RemoveItems, so a converting row is cancelled first.
                RemoveItems(new[] { tempHashCodeItem });
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 移除行：正在转换的先取消（它们的结果事件不再属于本页），然后看本轮是否已结束
        /// </summary>
        private void RemoveItems(IEnumerable<_1AudioConversionItemVM> items)
        {
            // ToList takes a snapshot of the input first. The selected-rows caller passes a lazy
            // query over Obc, and removing from Obc while enumerating it would throw.
            foreach (var item in items.ToList())
            {
                if (item.SwitchingStateEnum == SwitchingStateType.开始转换)
                {
                    // The row is cancelled before it is removed. Once it is gone, its cancel
                    // result finds no row in this VM and is ignored, which is why this method runs
                    // the end check itself.
                    item.Cts?.Cancel();
                }
                VM.Obc.Remove(item);
            }
            // When the list is emptied, the header box is unticked so it does not stay checked
            // over no rows.
            if (VM.Obc.Count <= 0)
            {
                Cbxlistview.IsChecked = false;
            }
            CheckConversionEnd();
        }
        #endregion

        #region 添加与移除
        private void EmptyStateuc_OnClickAddFileChanged()
        {
            // The empty-state layer's add link reuses the button handler, which does not use its
            // sender or arguments.
            BtnAddFile_Click(null, null);
        }

        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {
            // Builds a two-entry dialog filter; with FileKind 音频 it reads "音频文件|" + FileFilter +
            // "|所有文件|*.*", so any file can be picked and AddFile rejects what it cannot parse.
            var filter = FileKind + "文件|" + FileFilter + "|" + "所有文件|*.*";
            string[] fileArray = FileHelpBase.OpenFile("选择" + FileKind + "文件", filter);
            if (fileArray != null)
            {
                AddFile(fileArray);
            }
        }

        private void BtnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            var tempFolderPath = FileHelpBase.OpenFolder("选择文件夹");
            if (string.IsNullOrWhiteSpace(tempFolderPath)) { return; }
            AddFolder(tempFolderPath);
        }

        /// <summary>
        /// 移除选中的
        /// </summary>
        private void BtnRemovedSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row is ticked.
            if (VM.Obc.Count(w => w.IsSelect) <= 0)
            {
                return;
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            StaticForm.RemovedFileWindow removedFileWindow = new(null);
            try
            {
                removedFileWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            if (removedFileWindow.ShowDialog() == true)
            {
                // Passing the lazy Where is fine here, because RemoveItems copies it to a list
                // before removing anything.
                RemoveItems(VM.Obc.Where(w => w.IsSelect));
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 清空列表；有行在转换时不清空
        /// </summary>
        private void BtnRemovedFile_Click(object sender, RoutedEventArgs e)
        {
            if (VM.Obc.Count <= 0)
            {
                return;
            }
            // Clearing is refused while any row is queued or converting; those rows' results would
            // be ignored once the rows were gone.
            if (VM.Obc.Any(w => w.SwitchingStateEnum == SwitchingStateType.开始转换))
            {
                return;
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            StaticForm.RemovedFileWindow2 removedFileWindow = new();
            try
            {
                removedFileWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            // The mask is hidden before clearing; Clear raises one Reset change, which updates the
            // empty layer and the button text.
            var result = removedFileWindow.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            if (result == true)
            {
                Cbxlistview.IsChecked = false;
                VM.Obc?.Clear();
            }
        }

        /// <summary>
        /// 在后台逐个解析文件（GetDecodedFilePath、GetFfprobe），新行在全部完成后一起加入 VM.Obc，
        /// 然后列出不能添加和重复的文件
        /// </summary>
        public void AddFile(string[] fileArray)
        {
            if (fileArray == null || fileArray.Length <= 0) return;
            // Set by the progress window's cancel button on the UI thread and read by the worker
            // loop, which stops before the next file.
            bool IsCancel = false;
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            var AddFileIndex = 1;
            StaticForm.AddFileProgressWindow addFileProgress = new StaticForm.AddFileProgressWindow();
            try
            {
                addFileProgress.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            addFileProgress.OnCancelChanged += new Action(() => { IsCancel = true; });
            addFileProgress.SetIndexData("添加进度", fileArray[0], "正在添加中", fileArray.Length, AddFileIndex);
            // Uses Show, not ShowDialog, so the progress window stays responsive while parsing
            // runs on a background task.
            addFileProgress.Show();
            List<string> DuplicateMsgArray = new List<string>();
            List<string> ErrorMsgArray = new List<string>();
            var tempObc = new List<_1AudioConversionItemVM>();
            // A case-insensitive set of the paths already listed. HashSet.Add returns false for a
            // duplicate, which also catches the same file given twice in one drop, such as
            // C:\a.mp3 followed by c:\A.MP3.
            var existPaths = new HashSet<string>(VM.Obc.Select(w => w.FilePath), StringComparer.OrdinalIgnoreCase);
            // 新行的输出设置：页面上的格式和保存路径
            var tempCbxDCGS = CbxDCGS.SelectedItem as GlobalComboBox;
            // The selections are read here on the UI thread because the worker must not touch WPF
            // controls.
            var tempCmbSaveSelect = CmbSaveSelect.SelectedItem as GlobalComboBox;
            Task.Factory.StartNew(() =>
            {
                foreach (var item in fileArray)
                {
                    if (IsCancel) { break; }
                    // Progress is sent back to the window through Dispatcher.Invoke; file index 2
                    // of 4 shows 2 / 4 * 100 = 50.
                    Dispatcher.Invoke(new Action(() => { addFileProgress.SetData(item, (double)AddFileIndex / fileArray.Length * 100, AddFileIndex); }));
                    if (!existPaths.Add(item))
                    {
                        DuplicateMsgArray.Add(item);
                        continue;
                    }
                    // GetDecodedFilePath returns the path to probe and a flag that later becomes
                    // SpecialFormat; a blank result rejects the file.
                    string outputFile = AudioFormatHelpBase.GetDecodedFilePath(item, out bool IsValidFormat);
                    if (string.IsNullOrWhiteSpace(outputFile))
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    // ffprobe output is read from a JSON file; if the returned path does not
                    // exist, the file is rejected.
                    var ffprobeJsonPath = FfmpegHelpBase.GetFfprobe(outputFile, out string jsonPathToDelete);
                    if (!File.Exists(ffprobeJsonPath))
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    // Builds the row from the JSON; the original path becomes FilePath and the
                    // decoded path becomes RealPath.
                    var tempHashCodeItem = SetAdd_1AudioConversionItemVM(ffprobeJsonPath, item, outputFile);
                    try
                    {
                        // The JSON is deleted after parsing; a failed delete is ignored.
                        File.Delete(jsonPathToDelete);
                    }
                    catch { }
                    if (tempHashCodeItem == null)
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    // A false flag together with zero bit rate, size, channels and duration means
                    // the probe found nothing usable, so the file is rejected.
                    if (IsValidFormat == false && tempHashCodeItem.BitRate == 0 && tempHashCodeItem.Size == 0 && tempHashCodeItem.Channels == 0 && tempHashCodeItem.Duration.TotalMilliseconds <= 0)
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    tempHashCodeItem.SpecialFormat = IsValidFormat;
                    // Every new row gets its own settings object, built from the page selections
                    // captured above, so later SetWindow edits affect only that row.
                    tempHashCodeItem.SetOutputFormatItem(NewOutputFormatItem(tempCbxDCGS, tempCmbSaveSelect));
                    // The key is assigned only to rows that will be added.
                    tempHashCodeItem.GetHashCodeStr();
                    tempObc.Add(tempHashCodeItem);
                    AddFileIndex++;
                }
            }).ContinueWith(t =>
            {
                // ContinueWith runs however the task ended; the rows gathered so far, including
                // those before a cancel, are added on the UI thread in one pass.
                Dispatcher.Invoke(new Action(() =>
                {
                    foreach (var item in tempObc)
                    {
                        VM.Obc.Add(item);
                    }
                    // The progress window closes and the mask is hidden only after all rows are
                    // in.
                    addFileProgress.Close();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    // Files that could not be parsed are reported first, then duplicates, each in
                    // its own modal window.
                    if (ErrorMsgArray.Count > 0)
                    {
                        WarningMessageShow(ErrorMsgArray);
                    }
                    if (DuplicateMsgArray.Count > 0)
                    {
                        WarningMessage3Show(DuplicateMsgArray);
                    }
                }));
            });
        }

        /// <summary>
        /// 检查文件夹后，把其中（含子文件夹）符合 FileFilter 的文件交给 AddFile
        /// </summary>
        public void AddFolder(string tempFolderPath)
        {
            if (string.IsNullOrWhiteSpace(tempFolderPath))
            { return; }
            // Three checks run in turn: valid path, folder access, drive present. Each failure
            // shows its own warning and stops.
            if (!FileHelpBase.IsValidPath(tempFolderPath))
            {
                ShowWarning(WarningMessageType.Warning, "提示", "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                return;
            }
            if (!FileHelpBase.CheckFolderAccess(tempFolderPath))
            {
                ShowWarning(WarningMessageType.Warning, "提示", "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                return;
            }
            if (!FileHelpBase.CheckDriveExists(tempFolderPath))
            {
                ShowWarning(WarningMessageType.Warning, "提示", "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                return;
            }
            List<string> fileArray = null;
            try
            {
                // Turns the wildcard list into suffixes for GetFiles: "*.mp3;*.wav" becomes ".mp3"
                // and ".wav".
                var filterArray = FileFilter.Split(';').Select(f => f.Trim('*')).ToList();
                // GetFiles 的通配符在 Windows 上也会匹配更长的后缀，这里再按后缀筛一次
                fileArray = FileHelpBase.GetFiles(tempFolderPath, filterArray)
                    .Where(w => AudioFormatHelpBase.IsValidAudioFiles(Path.GetExtension(w), FileFilter)).ToList();
            }
            catch (Exception)
            {
                // Any failure while listing is reported as a prompt that suggests using the file
                // picker instead.
                ShowWarning(WarningMessageType.Prompt, "提示", "无法访问所选文件夹", "请尝试点击“添加文件”按钮，选择这个文件夹的" + FileKind + "文件。");
                return;
            }
            // When no file matches, a warning naming FileKind is shown instead of running an empty
            // add.
            if (fileArray == null || fileArray.Count <= 0)
            {
                ShowWarning(WarningMessageType.Warning, "提示", "这个文件夹没有找到" + FileKind + "文件。", "这个文件夹没有找到" + FileKind + "文件。");
                return;
            }
            // The files found are passed to AddFile, so duplicate and parse checks are the same as
            // for picked files.
            AddFile(fileArray.ToArray());
        }

        /// <summary>
        /// Shows a modal warning, with the mask up only while the window is open.
        /// </summary>
        private void ShowWarning(WarningMessageType type, string title, string messageTitle, string messageText)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            StaticForm.WarningMessageWindow wm = new StaticForm.WarningMessageWindow(type, title, messageTitle, messageText);
            try
            {
                wm.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            wm.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 新行的输出设置：格式取页面的选择，采样率、比特率、声道取该格式列表的默认项（第一、最后、第一，同 SetWindow），音量 100
        /// </summary>
        private static OutputFormatHelpBase NewOutputFormatItem(GlobalComboBox cbxDCGSItem, GlobalComboBox cmbSaveSelectItem)
        {
            // Looks up the option lists for the selected format by its index in DCGSArray.
            AudioFormatHelpBase.GetDCGSArray(AudioFormatHelpBase.DCGSArray.IndexOf(cbxDCGSItem), out var cylArray, out var sdArray, out var zlArray);
            // Volume is fixed at 100, and the save entry is the page's current selection.
            return new OutputFormatHelpBase(cbxDCGSItem, cylArray.FirstOrDefault(), zlArray.LastOrDefault(), sdArray.FirstOrDefault(), 100, cmbSaveSelectItem);
        }

        /// <summary>
        /// 由 ffprobe 的 JSON 建一行：标签取 format.tags（没有时取音频流的），大小、时长取 format，
        /// 采样率、声道、比特率取第一个音频流（视频文件的第一个流通常是视频）。
        /// 有流但没有音频流的文件不能添加，返回 null；解析出错也返回 null。
        /// </summary>
        private _1AudioConversionItemVM SetAdd_1AudioConversionItemVM(string json, string filePath, string realPath)
        {
            // The json parameter holds a file path at first and is then overwritten with the
            // file's text.
            _1AudioConversionItemVM itemVM = new _1AudioConversionItemVM();
            try
            {
                itemVM.RealPath = realPath;
                json = File.ReadAllText(json);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(json);
                    var streams = jsonObject["streams"] as Newtonsoft.Json.Linq.JArray;
                    var audioStream = streams?.FirstOrDefault(w => w["codec_type"]?.ToString() == "audio");
                    // When the stream list is missing or empty, the row is still built, with
                    // sample rate, channels and bit rate all 0.
                    if (streams != null && streams.Count > 0 && audioStream == null)
                    {
                        return null;
                    }
                    // A missing tag key becomes an empty string, and the year reads date before
                    // year.
                    var tags = jsonObject["format"]?["tags"] ?? audioStream?["tags"];
                    if (tags != null)
                    {
                        itemVM.SetAudioInformationItem((tags["title"] ?? "").ToString(), (tags["artist"] ?? "").ToString(), (tags["album"] ?? "").ToString(), (tags["date"] ?? tags["year"] ?? "").ToString(), (tags["genre"] ?? "").ToString());
                    }
                    var sizeString = jsonObject["format"]?["size"]?.ToString() ?? "0";
                    // A size that is missing or cannot be parsed gives 0, which leaves SizeValue
                    // null.
                    itemVM.Size = long.TryParse(sizeString, out var size) ? size : 0;
                    // Parsed with the invariant culture so that a dot decimal such as "215.5"
                    // reads the same under any system culture; 215.5 becomes 3 min 35.5 s. On
                    // failure, Duration keeps its zero default.
                    if (double.TryParse(jsonObject["format"]?["duration"]?.ToString() ?? "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var durationInSeconds))
                    {
                        itemVM.Duration = TimeSpan.FromSeconds(durationInSeconds);
                    }
                    // Missing audio fields come out as 0, because TryParse of null fails.
                    itemVM.SampleRate = long.TryParse(audioStream?["sample_rate"]?.ToString(), out var sampleRate) ? sampleRate : 0;
                    itemVM.Channels = long.TryParse(audioStream?["channels"]?.ToString(), out var channels) ? channels : 0;
                    itemVM.BitRate = long.TryParse(audioStream?["bit_rate"]?.ToString(), out var bitRate) ? bitRate : 0;
                }
                else
                {
                    // An empty JSON file falls back to the size on disk with a zero duration.
                    FileInfo fileInfo = new FileInfo(filePath);
                    itemVM.Size = fileInfo.Length;
                    itemVM.Duration = new TimeSpan(0);
                }
                // FileName and FilePath are set from the original path on both branches.
                itemVM.FileName = Path.GetFileName(filePath);
                itemVM.FilePath = filePath;
            }
            catch (Exception)
            {
                // Any exception, such as a missing file or bad JSON, makes the row impossible to
                // add.
                itemVM = null;
            }
            return itemVM;
        }

        /// <summary>
        /// 无法添加的文件提示
        /// </summary>
        public void WarningMessageShow(List<string> listarray)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            StaticForm.WarningMessage2Window wm = new StaticForm.WarningMessage2Window(listarray);
            try
            {
                wm.Owner = Application.Current.MainWindow;
            }
            catch { }
            wm.ShowDialog();
            MainWindow.Pub_Initialize.Activate();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 重复文件提示
        /// </summary>
        public void WarningMessage3Show(List<string> listarray)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            StaticForm.WarningMessage3Window wm = new StaticForm.WarningMessage3Window(listarray);
            try
            {
                wm.Owner = Application.Current.MainWindow;
            }
            catch { }
            wm.ShowDialog();
            MainWindow.Pub_Initialize.Activate();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }
        #endregion

        #region 开始与停止
        /// <summary>
        /// 成批开始：选中且未在转换的行，没有选中时取全部未在转换的行；非会员按音频分割页的试用限制
        /// 截到剩余次数，然后全部交给 FfmpegTaskManager1 排队
        /// </summary>
        private void BtnConversion_Click(object sender, RoutedEventArgs e)
        {
            var tempIsSelectArray = VM.Obc.Where(w => w.IsSelect && w.SwitchingStateEnum != SwitchingStateType.开始转换).ToList();
            if (tempIsSelectArray.Count <= 0)
            {
                tempIsSelectArray = VM.Obc.Where(w => w.SwitchingStateEnum != SwitchingStateType.开始转换).ToList();
            }
            if (tempIsSelectArray.Count <= 0)
            {
                return;
            }
            // The folder check runs before the trial gate, so a cancelled prompt starts nothing
            // and uses no trial.
            if (!SelectFileShow(tempIsSelectArray))
            {
                return;
            }
            string Availability_times = FreeTimesHelperBase.GetFreeTimesData();
            // Any value other than "-1" goes through the trial gate, and the value is read as the
            // number of trial uses already counted.
            if (Availability_times != "-1")
            {
                int temp_2 = 3;
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                // At 3 or more, every candidate row is marked 试用已满 and nothing starts.
                if (int.Parse(Availability_times) >= temp_2)
                {
                    // 次数超出3个
                    // 切换到VIP页面弹窗
                    bool isVIPCheck = false;
                    StaticForm.NoVIPWindow noVIPWindow = new("再想想");
                    try
                    {
                        noVIPWindow.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    noVIPWindow.VIPChangeEven += new System.Action(() => { isVIPCheck = true; });
                    noVIPWindow.ShowDialog();
                    if (!isVIPCheck)
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }
                    tempIsSelectArray.ForEach(w => w.SwitchingStateEnum = SwitchingStateType.试用已满);
                    return;
                }
                else
                {
                    bool isVIP = false;
                    bool TempIsVIPOpen = false;
                    StaticForm.NoVIPWindow noVIPWindow = new("继续试用");
                    try
                    {
                        noVIPWindow.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    noVIPWindow.ContinueChangeEven += new System.Action(() => { TempIsVIPOpen = true; });
                    noVIPWindow.VIPChangeEven += new System.Action(() => { isVIP = true; });
                    noVIPWindow.ShowDialog();
                    // As with a single row, choosing VIP returns with the mask still up; closing
                    // without either choice starts nothing.
                    if (isVIP)
                    {
                        return;
                    }
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    if (!TempIsVIPOpen)
                    {
                        return;
                    }
                }
                // 只允许3个转化
                temp_2 = 3 - int.Parse(Availability_times);
                // Only the remaining count starts. With 1 use counted, 3 - 1 = 2, so of 5 rows the
                // first 2 are queued and the last 3 are marked 试用已满.
                tempIsSelectArray.Skip(temp_2).ToList().ForEach(w => w.SwitchingStateEnum = SwitchingStateType.试用已满);
                tempIsSelectArray = tempIsSelectArray.Take(temp_2).ToList();
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            // 转换开始
            IsConverted = true;
            // IsConverted is already true here, so the IsChecked = true inside StartItem does not
            // start a second task through CbxConversion_Checked.
            foreach (var tempHashCodeItem in tempIsSelectArray)
            {
                StartItem(tempHashCodeItem);
            }
        }

        /// <summary>
        /// 开始前检查行的自定义保存文件夹（Id -1）：不存在时由 NoFileSaveWindow 询问，
        /// null 取消开始，false 改回原文件夹（这些行和页面的保存路径都改为列表第一项）
        /// </summary>
        public bool SelectFileShow(IEnumerable<_1AudioConversionItemVM> items)
        {
            // Collects the distinct custom folders (Id -1) among the rows, so each folder is asked
            // about once, however many rows use it.
            var notes = items.Select(w => w.OutputFormatItem?.CmbSaveSelectItem).Where(w => w?.Id == -1).Select(w => w.Note).Distinct().ToList();
            foreach (var note in notes)
            {
                var tempRes = AssemblyInfoHelpBase.NoFileSaveWindow(note);
                // A cancel on any folder stops the whole start, even if earlier folders were
                // already answered.
                if (tempRes == null) { return false; }
                if (tempRes == false)
                {
                    foreach (var item in items.Where(w => w.OutputFormatItem?.CmbSaveSelectItem?.Id == -1 && w.OutputFormatItem.CmbSaveSelectItem.Note == note))
                    {
                        // Only the rows using this folder are reset to the first save-path entry.
                        item.OutputFormatItem.CmbSaveSelectItem = AssemblyInfoHelpBase.SaveFilePathArray[0];
                    }
                    // Setting ItemsSource to null first makes the reassignment a real change, so
                    // the combo box rebuilds from the list.
                    CmbSaveSelect.ItemsSource = null;
                    CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    CmbSaveSelect.SelectedIndex = 0;
                }
            }
            return true;
        }
        #endregion

        #region 保存路径选择
        /// <summary>
        /// 保存地址选择：Id 1 打开选择文件夹，检查后写入 SaveFilePath，并替换列表第一项为 Id -1 的新文件夹
        /// </summary>
        private void CmbSaveSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var resItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (resItem == null) return;
            // Id 0 hides the open-folder button; Id 1 is the choose-folder entry and runs the rest
            // of the handler.
            BtnOpenFolder.Visibility = resItem.Id == 0 ? Visibility.Collapsed : Visibility.Visible;
            if (resItem.Id != 1) return;
            var selectPath = FileHelpBase.OpenFolder("选择" + FileKind + "转换存放的文件夹");
            if (string.IsNullOrWhiteSpace(selectPath))
            {
                // Cancelling the folder picker returns the selection to the first entry.
                CmbSaveSelect.SelectedIndex = 0;
                return;
            }
            // Each failed check shows a warning and returns the selection to entry 0.
            if (!FileHelpBase.IsValidPath(selectPath))
            {
                StaticForm.WarningMessageWindow wm = new StaticForm.WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                wm.ShowDialog();
                CmbSaveSelect.SelectedIndex = 0;
                return;
            }
            if (!FileHelpBase.CheckFolderAccess(selectPath))
            {
                StaticForm.WarningMessageWindow wm = new StaticForm.WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                wm.ShowDialog();
                CmbSaveSelect.SelectedIndex = 0;
                return;
            }
            if (!FileHelpBase.CheckDriveExists(selectPath))
            {
                StaticForm.WarningMessageWindow wm = new StaticForm.WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                wm.ShowDialog();
                CmbSaveSelect.SelectedIndex = 0;
                return;
            }
            // The chosen folder overwrites the save-path file.
            File.WriteAllText(AssemblyInfoHelpBase.SaveFilePath, selectPath + Environment.NewLine);
            // The first list entry is replaced by the new folder with Id -1, the id that
            // SelectFileShow checks for existence.
            AssemblyInfoHelpBase.SaveFilePathArray.Remove(AssemblyInfoHelpBase.SaveFilePathArray[0]);
            AssemblyInfoHelpBase.SaveFilePathArray.Insert(0, new GlobalComboBox()
            {
                Id = -1,
                Note = selectPath,
                Contents = selectPath,
            });
            // Rebinding raises SelectionChanged with no selection, which returns at once, and then
            // with the new Id -1 entry, which is not 1, so this handler does not loop.
            CmbSaveSelect.ItemsSource = null;
            CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
            CmbSaveSelect.SelectedIndex = 0;
        }

        /// <summary>
        /// 打开所选的保存文件夹
        /// </summary>
        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            var resItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (resItem != null)
            {
                // Opens the Contents of the selected entry; for a custom folder, this is the same
                // path as its Note.
                FileHelpBase.OpenFolderProcessStart(resItem.Contents);
            }
        }
        #endregion
    }
}
