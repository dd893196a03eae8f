/*
 * 音频压缩页：文件经选择、文件夹或拖放加入，探测后成为 VM.Obc 中的行；每行可在“设置”中按文件大小或按
 * 比特率选择压缩方式和输出格式。压缩由行上的“压缩”勾选框逐行启动，或由开始按钮批量启动。每次压缩先把源文件
 * 按所选音量转成临时 .aiff（进度 0-50），再由 FfmpegHelpBase.ExtractAndConvertAudio2 压缩成
 * “压缩_<文件名>.<格式>”（进度 50-100）。结果经 On3 成功、失败、取消事件回到本页，本页据共享计数
 * FfmpegHelpBase.activeTasks 决定何时解锁开始按钮并弹出 NormalUserWindow。
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyleto.Globals;
using Cyleto.MvvM.Models;
using Cyleto.MvvM.Models._3AudioMerge;
using Cyleto.MvvM.VM._3AudioMerge;

namespace Cyleto.MvvM.View
{
    /// <summary>
    /// _3AudioMergeViewUC.xaml 的交互逻辑
    /// </summary>
    public partial class _3AudioMergeViewUC : UserControl
    {
        /// <summary>
        /// 列表数据，Obc 是列表的数据源
        /// </summary>
        private _3AudioMergeVM VM;
        /// <summary>
        /// 批量开始后为 true，此时逐行启动不再弹出试用窗口而直接计一次试用；按下未勾选的“压缩”框时清除。
        /// </summary>
        public bool IsAllConversion { get; private set; }
        /// <summary>
        /// 批量压缩进行中。此时勾选行上的“压缩”框不会另起任务。
        /// </summary>
        public bool IsConverted { get; private set; }

        /// <summary>
        /// 新行默认按文件大小压缩到源文件的这个比例（与设置窗口滑块同一含义）
        /// </summary>
        private const double DefaultSliderValue = 0.5;

        /// <summary>
        /// The three FfmpegHelpBase events are static, so every constructed instance of this page
        /// subscribes to them and receives the result of each compressed row, whichever page
        /// started it.
        /// </summary>
        public _3AudioMergeViewUC()
        {
            InitializeComponent();
            // One view model serves two roles: it is the DataContext for the bindings, and its Obc
            // collection is the list's item source set just below.
            this.VM = new _3AudioMergeVM();
            this.DataContext = VM;
            // 文件保存路径
            CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
            CmbSaveSelect.SelectedIndex = 0;
            this.listview.ItemsSource = VM.Obc;
            // The empty-list overlay starts out visible. From then on, Obc_CollectionChanged alone
            // decides whether it is shown.
            this.EmptyStateuc.Visibility = Visibility.Visible;
            // Each add, remove or clear on Obc refreshes both the overlay and the row count shown
            // on the start button.
            VM.Obc.CollectionChanged += Obc_CollectionChanged;
            // 静态事件：由 FfmpegHelpBase.ExtractAndConvertAudio2 的 Exited 处理中触发
            FfmpegHelpBase.On3CancelTheTaskChanged += FfmpegHelpBase_On3CancelTheTaskChanged;
            FfmpegHelpBase.On3ErrorChanged += FfmpegHelpBase_On3ErrorChanged;
            FfmpegHelpBase.On3SuccessChanged += FfmpegHelpBase_On3SuccessChanged;
        }

        #region 完成、失败、取消
        /// <summary>
        /// 压缩完成。FfmpegHelpBase 已经释放信号量并减少 activeTasks，且写好了 OutFilePath。
        /// 最后一个任务结束时解锁开始按钮并弹出 NormalUserWindow。
        /// </summary>
        private void FfmpegHelpBase_On3SuccessChanged(_3AudioMergeItemVM obj)
        {
            // The success event can arrive from a non-UI thread, so the row is updated through
            // Dispatcher.Invoke. Invoke waits until the update is done, so the row already shows
            // 完成压缩 before the task count below is checked.
            Dispatcher.Invoke(new Action(() =>
            {
                // The open-file button on the row is shown only when the compression left an
                // output path.
                obj.FileItemVis = string.IsNullOrWhiteSpace(obj.OutFilePath) ? Visibility.Collapsed : Visibility.Visible;
                obj.Progress = 100;
                // 先改状态再取消勾选，CbxConversion_Unchecked 才不会把勾选恢复
                obj.AudioMergeStateEnum = AudioMergeStateType.完成压缩;
                obj.IsChecked = false;
            }));
            try
            {
                // This runs once for every successful row. An exception here is only logged, so
                // the unlock and the dialog below still happen.
                FreeTimesHelperBase.SetFreeTimesData(null);
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }

            // Only the row that finishes last enters this branch. For example, in a batch of two,
            // the first success leaves the count at 1 and does nothing here, and the second brings
            // it to 0 and unlocks the page.
            if (FfmpegHelpBase.activeTasks <= 0)
            {
                IsConverted = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    // The mask stays up while the dialog is open. It is removed by either of the
                    // dialog's two events, or by the check after ShowDialog.
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                    BtnConversion.IsEnabled = true;
                    // The dialog gets only the output path of the row that finished last, even
                    // when a batch produced several files.
                    string outputPathFileName = obj.OutFilePath;

                    // 转换后跳出广告弹窗
                    StaticForm.NormalUserWindow normalUserWindow = new StaticForm.NormalUserWindow(outputPathFileName, false);
                    try
                    {
                        // If setting Owner throws, the exception is ignored and the dialog opens
                        // without an owner. The same pattern is used for every dialog in this
                        // page.
                        normalUserWindow.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    normalUserWindow.OnCloseVIPChanged += new System.Action(() => { MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed); });
                    normalUserWindow.OnOpenVIPChanged += new System.Action(() => { MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed); });
                    // Any result other than true removes the mask here. On true, the mask is left
                    // to the two event handlers above.
                    if (normalUserWindow.ShowDialog() != true)
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }
                }));
            }
        }

        /// <summary>
        /// 压缩失败：FfmpegHelpBase 在失败时不释放任务数量，由本页减少 activeTasks。
        /// </summary>
        private void FfmpegHelpBase_On3ErrorChanged(_3AudioMergeItemVM obj)
        {
            // The failure event path passes countDown true, so this page lowers activeTasks for
            // it.
            SetErrorState(obj, true);
        }

        /// <summary>
        /// 标记失败。countDown 为 false 时任务数量已由 FfmpegHelpBase.FfmpegSemaphoreRelease 减过
        /// （ExtractAndConvertAudioAiff 返回 -1、ExtractAndConvertAudio2 抛出异常的情况）。
        /// </summary>
        private void SetErrorState(_3AudioMergeItemVM obj, bool countDown)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Rows marked SpecialFormat during adding end as 解析失败 with full progress and a
                // visible file button. All other rows end as 压缩失败 with progress reset to 0.
                if (obj.SpecialFormat)
                {
                    obj.AudioMergeStateEnum = AudioMergeStateType.解析失败;
                    obj.Progress = 100;
                    obj.FileItemVis = Visibility.Visible;
                }
                else
                {
                    obj.AudioMergeStateEnum = AudioMergeStateType.压缩失败;
                    obj.Progress = 0;
                }
                // IsChecked is cleared only after the state has left 开始压缩. If the order were
                // reversed, CbxConversion_Unchecked would set the box back to checked.
                obj.IsChecked = false;
            }));
            if (countDown)
            {
                // 更新任务数量
                lock (FfmpegHelpBase.lockObj)
                {
                    // This is the same lock used by the increment in StartItem and the assignment
                    // in BtnConversion_Click, so the count is never changed from two threads at
                    // once.
                    FfmpegHelpBase.activeTasks -= 1;
                }
            }
            // The lock is released before the zero check is made.
            UnlockIfNoTask();
        }

        /// <summary>
        /// 停止压缩：Cts 置空，状态改为停止压缩，由本页减少 activeTasks。
        /// </summary>
        private void FfmpegHelpBase_On3CancelTheTaskChanged(_3AudioMergeItemVM obj)
        {
            // The token source is dropped on the calling thread. The next start gets a fresh one
            // from PrepareItem.
            obj.Cts = null;
            // The row keeps its output link visible if a path was written before the stop.
            Dispatcher.Invoke(new Action(() =>
            {
                obj.AudioMergeStateEnum = AudioMergeStateType.停止压缩;
                obj.FileItemVis = string.IsNullOrWhiteSpace(obj.OutFilePath) ? Visibility.Collapsed : Visibility.Visible;
                obj.IsChecked = false;
            }));
            // 更新任务数量
            lock (FfmpegHelpBase.lockObj)
            {
                FfmpegHelpBase.activeTasks -= 1;
            }
            UnlockIfNoTask();
        }

        /// <summary>
        /// 没有任务时结束批量状态并解锁开始按钮
        /// </summary>
        private void UnlockIfNoTask()
        {
            // This branch ends the batch and re-enables the start button. Unlike the success path,
            // it opens no dialog.
            if (FfmpegHelpBase.activeTasks <= 0)
            {
                IsConverted = false;
                // The button is reached through its Dispatcher because this is called from
                // RunCompression on a pool thread as well as from the UI thread.
                BtnConversion.Dispatcher.Invoke(() => { BtnConversion.IsEnabled = true; });
            }
        }
        #endregion

        /// <summary>
        /// 列表变化时同步空列表提示层和开始按钮上的选中数量
        /// </summary>
        private void Obc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Dispatcher.Invoke also runs directly when it is already on the UI thread, so the
            // refresh happens before the collection change returns.
            this.Dispatcher.Invoke(() =>
            {
                // A null Obc makes the comparison false, so the overlay shows exactly as it does
                // for an empty list.
                this.EmptyStateuc.Visibility = VM.Obc?.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                SetConversionContent();
            });
        }

        /// <summary>
        /// 开始按钮文字：有选中行时显示数量，如 开始压缩(2)
        /// </summary>
        private void SetConversionContent()
        {
            // The count uses the IsSelect ticks, not the running state. With two rows ticked, the
            // caption reads 开始压缩(2), and with none ticked it reads 开始压缩.
            int count = VM.Obc.Count(w => w.IsSelect);
            BtnConversion.Content = count <= 0 ? "开始压缩" : $"开始压缩({count})";
        }

        #region 拖放与列宽
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // The Copy effect shows the drop cursor only for content that IsValidAudioFile
                // accepts. Any exception while the drag data is read falls back to the default
                // effect.
                e.Effects = AudioFormatHelpBase.IsValidAudioFile(e, AudioFormatHelpBase.AudioConversionFile) ? DragDropEffects.Copy : DragDropEffects.None;
            }
            catch { }
        }

        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = AudioFormatHelpBase.IsValidAudioFile(e, AudioFormatHelpBase.AudioConversionFile) ? DragDropEffects.Copy : DragDropEffects.None;
            }
            catch { }
        }

        /// <summary>
        /// 音频文件整批交给 AddFile；否则把第一个路径当作文件夹交给 AddFolder
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The cast yields null when the drag holds no FileDrop data, and the check below
                // ends the drop in that case.
                var fileArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fileArray == null || fileArray.Length == 0)
                {
                    return;
                }
                // When the drop passes the audio check, the whole array goes to AddFile. Otherwise
                // only the first path is tried, as a folder, and any other dropped paths are
                // ignored.
                if (AudioFormatHelpBase.IsValidAudioFile(e, AudioFormatHelpBase.AudioConversionFile))
                {
                    e.Handled = true;
                    AddFile(fileArray);
                }
                else if (Directory.Exists(fileArray[0]))
                {
                    AddFolder(fileArray[0]);
                }
            }
            catch { }
        }

        private void listview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnWidths();
        }

        /// <summary>
        /// 文件名列占用其余列剩下的宽度，最小 125
        /// </summary>
        private void AdjustColumnWidths()
        {
            double occupiedWidth = 0;
            // Auto-sized columns have a NaN Width, and NaN > 0 is false. Such columns, and columns
            // with zero width, are therefore left out of the occupied total.
            foreach (GridViewColumn column in ((GridView)listview.View).Columns)
            {
                if (column != TitleColumn && column.Width > 0)
                {
                    occupiedWidth += column.ActualWidth;
                }
            }
            // For example, a list 800 wide with 600 taken by the other columns gives the title
            // column 200. With 700 taken, the title column gets the 125 floor instead.
            double remainingWidth = listview.ActualWidth - occupiedWidth;
            TitleColumn.Width = Math.Max(remainingWidth, 125);
        }
        #endregion

        #region 选中
        private void Cbxlistview_Checked(object sender, RoutedEventArgs e)
        {
            // The header box ticks or unticks every row through the view model. The caption is
            // then recounted.
            VM.SetObcIsSelect(true);
            SetConversionContent();
        }

        private void Cbxlistview_Unchecked(object sender, RoutedEventArgs e)
        {
            VM.SetObcIsSelect(false);
            SetConversionContent();
        }

        private void CbxIsSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Row tick boxes only change IsSelect through binding, so this handler just refreshes
            // the caption.
            SetConversionContent();
        }

        private void CbxIsSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            SetConversionContent();
        }
        #endregion

        #region 单行压缩与停止
        /// <summary>
        /// 勾选行上的“压缩”框：启动这一行
        /// </summary>
        private void CbxConversion_Checked(object sender, RoutedEventArgs e)
        {
            // Each row control carries its row's key in Uid, and GetObcHashCode turns that key
            // back into the row. A blank key or a row that can't be found ends the handler without
            // doing anything.
            var checkBox = sender as CheckBox;
            if (checkBox == null || string.IsNullOrWhiteSpace(checkBox.Uid))
            {
                return;
            }
            var tempHashCodeItem = VM.GetObcHashCode(checkBox.Uid);
            if (tempHashCodeItem == null)
            {
                return;
            }
            // StartItem is also reached from BtnSet_Click, so all the checks for a start live
            // there.
            StartItem(tempHashCodeItem);
        }

        /// <summary>
        /// 启动一行的压缩：检查保存路径、非会员的试用次数（与分割页相同），然后计入 activeTasks 并在后台执行
        /// RunCompression。被拒绝时取消这一行的勾选。
        /// </summary>
        private void StartItem(_3AudioMergeItemVM tempHashCodeItem)
        {
            // 已在压缩（批量中的这一行，或正在停止）：不另起任务
            if (tempHashCodeItem.AudioMergeStateEnum == AudioMergeStateType.开始压缩)
            {
                return;
            }
            // 批量进行中，单行勾选不起作用
            if (IsConverted)
            {
                // Setting IsChecked back to false undoes the user's click, so the box does not
                // show a row that is not running.
                tempHashCodeItem.IsChecked = false;
                return;
            }
            // SelectFileShow returns false only when the user cancels the save-folder prompt. The
            // row is unticked in that case.
            if (!SelectFileShow())
            {
                tempHashCodeItem.IsChecked = false;
                return;
            }
            // Any error marker left from an earlier run is hidden before the new attempt.
            tempHashCodeItem.ErrorVis = Visibility.Collapsed;
            var TempIsVIPOpen = false;
            // A missing UserConfig and any isreg value other than 1 both go through the trial
            // checks. When isreg is 1, the else branch below lets the row start at once.
            if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                // At three or more counted trials the row does not start. The dialog is shown only
                // outside a batch, and whatever the dialog returns, the row is unticked and the
                // mask is removed.
                if (AssemblyInfoHelpBase.FreeTimesNumBer >= 3)
                {
                    // 次数超出3个
                    // 切换到VIP页面弹窗
                    if (!IsAllConversion)
                    {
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
                    }
                    tempHashCodeItem.IsChecked = false;
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    return;
                }
                else
                {
                    // With fewer than three trials, a single start asks first. Choosing continue
                    // adds one to FreeTimesNumBer and starts the row. Choosing the VIP action
                    // unticks the row and returns without removing the mask here. Closing the
                    // dialog any other way unticks the row.
                    bool isVIP = false;
                    if (!IsAllConversion)
                    {
                        StaticForm.NoVIPWindow noVIPWindow = new("继续试用");
                        try
                        {
                            noVIPWindow.Owner = MainWindow.Pub_Initialize;
                        }
                        catch { }
                        noVIPWindow.ContinueChangeEven += new System.Action(() => { TempIsVIPOpen = true; });
                        noVIPWindow.VIPChangeEven += new System.Action(() => { isVIP = true; });
                        noVIPWindow.ShowDialog();
                        if (isVIP)
                        {
                            tempHashCodeItem.IsChecked = false;
                            return;
                        }
                        if (TempIsVIPOpen)
                        {
                            AssemblyInfoHelpBase.FreeTimesNumBer += 1;
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        }
                        else
                        {
                            tempHashCodeItem.IsChecked = false;
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                            return;
                        }
                    }
                    else
                    {
                        // While IsAllConversion is set, the count is raised without a dialog. For
                        // example, FreeTimesNumBer 2 becomes 3 here, and the next single start
                        // then meets the limit above.
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        TempIsVIPOpen = true;
                        AssemblyInfoHelpBase.FreeTimesNumBer += 1;
                    }
                }
            }
            else
            {
                // Registered users skip every trial check.
                TempIsVIPOpen = true;
            }

            if (TempIsVIPOpen)
            {
                // The count is raised before the background task starts, so the row's success,
                // failure or cancel path always has an increment to undo.
                lock (FfmpegHelpBase.lockObj)
                {
                    FfmpegHelpBase.activeTasks += 1;
                }
                // The start button stays disabled until activeTasks falls to zero in
                // UnlockIfNoTask or in the success handler.
                BtnConversion.IsEnabled = false;
                // The volume and save path are read from the controls here on the UI thread. The
                // pool task below reads only the prepared row.
                PrepareItem(tempHashCodeItem, GetVolume(), CmbSaveSelect.SelectedItem as GlobalComboBox);
                // RunCompression blocks until ffmpeg ends, so it runs on a pool thread.
                Task.Factory.StartNew(() => RunCompression(tempHashCodeItem));
            }
        }

        /// <summary>
        /// 按下前的状态：已勾选（压缩中）时发出停止请求；未勾选时清除 IsAllConversion，让接下来的单行启动弹出试用窗口。
        /// </summary>
        private void CbxConversion_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event fires before the click toggles the box, so IsChecked still holds
            // the state from before the click.
            var checkBox = sender as CheckBox;
            if (checkBox != null && !string.IsNullOrWhiteSpace(checkBox.Uid))
            {
                var tempHashCodeItem = VM.GetObcHashCode(checkBox.Uid);
                if (tempHashCodeItem == null)
                {
                    return;
                }
                if (tempHashCodeItem.IsChecked == true)
                {
                    // Cancel only sets the token. RunCompression looks at it before and after step
                    // 1, and the cancel path then clears the row and lowers the count.
                    tempHashCodeItem.Cts?.Cancel();
                }
                else
                {
                    // Clearing this flag means the single start that follows this click shows the
                    // trial dialog again, even after a batch has run.
                    IsAllConversion = false;
                }
            }
        }

        /// <summary>
        /// 压缩中的行被点掉勾选时恢复勾选：点击只是停止请求，勾选在完成、失败或停止的处理中（先改状态）才取消。
        /// </summary>
        private void CbxConversion_Unchecked(object sender, RoutedEventArgs e)
        {
            // This re-ticks the box only while the row is in 开始压缩. A click on a running row
            // therefore acts as a stop request and leaves the box ticked until the run ends.
            var checkBox = sender as CheckBox;
            if (checkBox != null && !string.IsNullOrWhiteSpace(checkBox.Uid))
            {
                var tempHashCodeItem = VM.GetObcHashCode(checkBox.Uid);
                if (tempHashCodeItem != null && tempHashCodeItem.AudioMergeStateEnum == AudioMergeStateType.开始压缩)
                {
                    tempHashCodeItem.IsChecked = true;
                }
            }
        }
        #endregion

        #region 压缩流程
        /// <summary>
        /// 在界面线程上为一行的压缩做准备：新的 Cts、音量、保存路径和状态。状态先于勾选改为“开始压缩”，
        /// 所以随后的 Checked 事件不会再启动一次。
        /// </summary>
        private void PrepareItem(_3AudioMergeItemVM item, double volume, GlobalComboBox cmbSaveSelectItem)
        {
            // Each run gets its own token source, so a cancel from an earlier run cannot affect
            // this one.
            item.Cts = new CancellationTokenSource();
            item.Progress = 0;
            item.OutputFormatItem.Volume = volume;
            // A null save selection leaves the row's previous save location unchanged.
            if (cmbSaveSelectItem != null)
            {
                item.OutputFormatItem.CmbSaveSelectItem = cmbSaveSelectItem;
            }
            item.AudioMergeStateEnum = AudioMergeStateType.开始压缩;
            item.IsChecked = true;
        }

        /// <summary>
        /// 一行的压缩（阻塞到 ffmpeg 结束或停止）：
        /// 步骤1 ExtractAndConvertAudioAiff 把 RealPath 按音量转成临时 .aiff（进度 0-50）；
        /// 步骤2 ExtractAndConvertAudio2 按行的 ModelType 压缩成 压缩_&lt;文件名&gt;.&lt;格式&gt;（进度 50-100），
        /// 结果由 On3 事件送回。
        /// </summary>
        private void RunCompression(_3AudioMergeItemVM item)
        {
            // isStep2 tells the catch block where the failure happened. Before step 2, this page
            // still owns the count. Once ExtractAndConvertAudio2 is entered, the count has already
            // been released.
            bool isStep2 = false;
            try
            {
                // A row stopped before it began goes straight to the cancel handler, which lowers
                // activeTasks.
                if (item.Cts == null || item.Cts.IsCancellationRequested)
                {
                    FfmpegHelpBase_On3CancelTheTaskChanged(item);
                    return;
                }
                #region 步骤1：转换aiff类型
                string aiffFilePath = AssemblyInfoHelpBase.AiffFilePath;
                // The temporary folder is created when first needed.
                if (!Directory.Exists(aiffFilePath))
                {
                    Directory.CreateDirectory(aiffFilePath);
                }
                // The temporary file is named after the source file plus .aiff, and then passed
                // through FileHelpBase.ReFileName before use.
                aiffFilePath = Path.Combine(aiffFilePath, Path.GetFileNameWithoutExtension(item.RealPath) + ".aiff");
                aiffFilePath = FileHelpBase.ReFileName(aiffFilePath);
                // 转换期间每 300 ms 进度加 0.1，最多到 50
                bool IsProgressTask = true;
                // The ticker starts at 0.1 and adds 0.1 every 300 ms, so it takes about 500 ticks,
                // roughly 150 seconds, to pass 50. It stops sooner once IsProgressTask turns
                // false.
                Task.Factory.StartNew(() =>
                {
                    double progressIndex = 0.1;
                    while (IsProgressTask)
                    {
                        progressIndex += 0.1;
                        VM.SetProgressValue(item, progressIndex);
                        if (progressIndex > 50)
                        {
                            break;
                        }
                        Thread.Sleep(300);
                    }
                });
                // This call blocks until the first conversion ends. The return code decides which
                // path follows.
                int outCode = FfmpegHelpBase.ExtractAndConvertAudioAiff(item.RealPath, aiffFilePath, item.HashCode, item.OutputFormatItem.Volume);
                // The ticker reads this captured local on its next pass, so it can write one more
                // small value up to 300 ms later.
                IsProgressTask = false;
                #endregion
                // A stop requested during step 1 is handled here, so step 2 is never started for
                // that row.
                if (item.Cts == null || item.Cts.IsCancellationRequested)
                {
                    FfmpegHelpBase_On3CancelTheTaskChanged(item);
                    return;
                }
                // Any non-zero code ends the row as failed. Only -1 means the count was already
                // released. For example, code 1 calls SetErrorState(item, true), and -1 calls
                // SetErrorState(item, false).
                if (outCode != 0)
                {
                    // -1：ExtractAndConvertAudioAiff 出现异常，已经 FfmpegSemaphoreRelease
                    SetErrorState(item, outCode != -1);
                    return;
                }
                #region 步骤2：压缩
                // Progress jumps to exactly 50, wherever the ticker stopped, before step 2 drives
                // it from 50 toward 100.
                VM.SetProgressValue(item, 50);
                isStep2 = true;
                // This method does not report the step 2 result itself. It comes back through the
                // On3 success, error or cancel events.
                FfmpegHelpBase.ExtractAndConvertAudio2(item, aiffFilePath);
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is logged first. SetErrorState then marks the row and lowers the
                // count only when step 2 had not begun.
                LogHelpBase.LogException(ex, "error_log");
                // ExtractAndConvertAudio2 抛出前已经 FfmpegSemaphoreRelease
                SetErrorState(item, !isStep2);
            }
        }
        #endregion

        #region 行按钮
        /// <summary>
        /// 打开输出文件所在位置；还没有输出时打开第一个保存路径
        /// </summary>
        private void BtnOpenFileItem_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem != null && !string.IsNullOrWhiteSpace(buttonItem.Uid))
            {
                var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
                // If the row has no output path yet, the first saved location's Note opens
                // instead. The ?. also covers a key that matched no row.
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
        /// 压缩设置：_3AudioMergeViewSetWindow 直接写行的 ModelType 和输出格式，返回的 _3FileSizeModels /
        /// _3BitRateModels 存到行上；窗口中的“开始压缩”在保存后启动这一行。
        /// </summary>
        private void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem == null || string.IsNullOrWhiteSpace(buttonItem.Uid))
            {
                return;
            }
            var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
            // The settings of a running row can't be edited.
            if (tempHashCodeItem == null || tempHashCodeItem.AudioMergeStateEnum == AudioMergeStateType.开始压缩)
            {
                return;
            }
            bool isConversion = false;
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            _3AudioMergeView._3AudioMergeViewSetWindow setWindow = new();
            try
            {
                setWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            // Both events store the returned model on the row. Only the start event also raises
            // the flag that starts the row after the dialog closes.
            setWindow.OnSaveSetChange += new Action<object>((object s) => { SetAudioMergeModel(tempHashCodeItem, s); });
            setWindow.OnConversionChange += new Action<object>((object s) =>
            {
                SetAudioMergeModel(tempHashCodeItem, s);
                isConversion = true;
            });
            // This must run before ShowDialog so the dialog opens with the row's saved size, mode
            // and format.
            setWindow.Set_3AudioMergeItemVM(tempHashCodeItem);
            setWindow.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            // The start runs after the dialog has closed and the mask is gone. The row's state was
            // not 开始压缩 on entry, so StartItem goes on to its checks.
            if (isConversion)
            {
                StartItem(tempHashCodeItem);
            }
        }

        /// <summary>
        /// 保存设置窗口返回的参数
        /// </summary>
        private void SetAudioMergeModel(_3AudioMergeItemVM item, object model)
        {
            // A row keeps both kinds of model. Only the one matching the returned type is
            // replaced, and the other stays as it was.
            if (model is _3FileSizeModels fileSizeModels)
            {
                item.FileSizeTypeItem = fileSizeModels;
            }
            else if (model is _3BitRateModels bitRateModels)
            {
                item.BitRateTypeItem = bitRateModels;
            }
        }

        /// <summary>
        /// 编辑标签：保存只改这一行，应用到全部改所有行
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem != null && !string.IsNullOrWhiteSpace(buttonItem.Uid))
            {
                var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
                if (tempHashCodeItem == null)
                {
                    return;
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                _1AudioConversionView.AudioInformationWindow audioInformationWindow = new(tempHashCodeItem.AudioInformationItem);
                try
                {
                    audioInformationWindow.Owner = Application.Current.MainWindow;
                }
                catch { }
                // Apply-to-all writes the same five tag values to every row in Obc, including any
                // row that is running.
                audioInformationWindow.OnAppliedToAllChanged += new Action<AudioFileInformationModels>((AudioFileInformationModels s) =>
                {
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
                // A result other than true removes the mask here. On true, the save or apply
                // handler has already removed it.
                if (!audioInformationWindow.ShowDialog().GetValueOrDefault())
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// 移除一行（压缩中的行不移除）
        /// </summary>
        private void BtnRemoved_Click(object sender, RoutedEventArgs e)
        {
            var buttonItem = sender as Button;
            if (buttonItem != null && !string.IsNullOrWhiteSpace(buttonItem.Uid))
            {
                var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
                // A running row can't be removed.
                if (tempHashCodeItem == null || tempHashCodeItem.AudioMergeStateEnum == AudioMergeStateType.开始压缩)
                {
                    return;
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                StaticForm.RemovedFileWindow removedFileWindow = new(tempHashCodeItem.FilePath);
                try
                {
                    removedFileWindow.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                if (removedFileWindow.ShowDialog() == true)
                {
                    // Removing the row raises CollectionChanged, which refreshes the overlay and
                    // the caption.
                    VM.Obc.Remove(tempHashCodeItem);
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            }
        }
        #endregion

        #region 添加与移除
        private void EmptyStateuc_OnClickAddFileChanged()
        {
            // The overlay's add action reuses the file button handler. That handler reads neither
            // argument, so passing nulls is enough.
            BtnAddFile_Click(null, null);
        }

        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {
            var filter = @"音频文件|" + AudioFormatHelpBase.AudioConversionFile + "|" + "所有文件|*.*";
            string[] fileArray = FileHelpBase.OpenFile("选择音频文件", filter);
            // A null result means no files were chosen, and nothing is added.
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
        /// 移除选中的（压缩中的行保留）
        /// </summary>
        private void BtnRemovedSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // Running rows are left out, so the confirmation is shown only if at least one
            // selected row can actually go.
            var removeArray = VM.Obc.Where(w => w.IsSelect && w.AudioMergeStateEnum != AudioMergeStateType.开始压缩).ToList();
            if (removeArray.Count <= 0)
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
                foreach (var item in removeArray)
                {
                    VM.Obc.Remove(item);
                }
                // The header box is cleared when the list empties. Its Unchecked handler then
                // clears selection on the empty list and resets the caption.
                if (VM.Obc.Count <= 0)
                {
                    Cbxlistview.IsChecked = false;
                }
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 清空列表；有行正在压缩时不清空
        /// </summary>
        private void BtnRemovedFile_Click(object sender, RoutedEventArgs e)
        {
            if (VM.Obc.Count <= 0)
            {
                return;
            }
            // A clear is refused outright while any row is running. No dialog is shown.
            if (VM.Obc.Any(w => w.AudioMergeStateEnum == AudioMergeStateType.开始压缩))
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
            var result = removedFileWindow.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            if (result == true)
            {
                // The header box is unticked before the rows go, so its handler runs while the
                // rows are still present.
                Cbxlistview.IsChecked = false;
                VM.Obc?.Clear();
            }
        }

        /// <summary>
        /// 后台逐个添加文件：去重、GetDecodedFilePath、GetFfprobe、生成行；完成后在界面线程加入列表并提示无法添加和重复的文件。
        /// </summary>
        public void AddFile(string[] fileArray)
        {
            if (fileArray == null || fileArray.Length <= 0)
            {
                return;
            }
            AddFileArray(fileArray.ToList());
        }

        /// <summary>
        /// 检查文件夹后把其中的音频文件交给 AddFileArray
        /// </summary>
        public void AddFolder(string tempFolderPath)
        {
            if (string.IsNullOrWhiteSpace(tempFolderPath))
            { return; }

            // The folder is checked in a fixed order: a valid path, then access, then an existing
            // drive. The first failure shows its warning and stops.
            if (!FileHelpBase.IsValidPath(tempFolderPath))
            {
                ShowFolderWarning(WarningMessageType.Warning, "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                return;
            }
            if (!FileHelpBase.CheckFolderAccess(tempFolderPath))
            {
                ShowFolderWarning(WarningMessageType.Warning, "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                return;
            }
            if (!FileHelpBase.CheckDriveExists(tempFolderPath))
            {
                ShowFolderWarning(WarningMessageType.Warning, "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                return;
            }
            List<string> allFiles = null;
            try
            {
                // The unfiltered recursive listing is only used to prove the folder can be read
                // and is not empty. The files actually added come from GetFiles with the audio
                // filter.
                allFiles = Directory.EnumerateFiles(@tempFolderPath, "*.*", SearchOption.AllDirectories).ToList();
            }
            catch (Exception)
            {
                ShowFolderWarning(WarningMessageType.Prompt, "无法访问所选文件夹", "请尝试点击“添加文件”按钮，选择这个文件夹的音频文件。");
                return;
            }
            if (allFiles == null || allFiles.Count <= 0)
            {
                ShowFolderWarning(WarningMessageType.Warning, "这个文件夹没有找到音频文件。", "这个文件夹没有找到音频文件。");
                return;
            }
            // AudioConversionFile holds the patterns joined by ';', and it is split into the
            // filter list here.
            var filterArray = AudioFormatHelpBase.AudioConversionFile.Split(';').ToList();
            List<string> fileArray = FileHelpBase.GetFiles(tempFolderPath, filterArray);
            if (fileArray == null || fileArray.Count <= 0)
            {
                ShowFolderWarning(WarningMessageType.Warning, "这个文件夹没有找到音频文件。", "这个文件夹没有找到音频文件。");
                return;
            }
            AddFileArray(fileArray);
        }

        private void ShowFolderWarning(WarningMessageType type, string messageTitle, string messageText)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            StaticForm.WarningMessageWindow wm = new StaticForm.WarningMessageWindow(type, "提示", messageTitle, messageText);
            try
            {
                wm.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            wm.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 添加文件的后台流程（AddFile 与 AddFolder 共用）
        /// </summary>
        private void AddFileArray(List<string> fileArray)
        {
            // The cancel flag is set by the progress window and read at the top of each pass, so
            // the file being processed is finished before the loop stops.
            bool IsCancel = false;
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            // The shown index starts at 1 and advances only after a row is built. Duplicates and
            // failures therefore leave the displayed count where it was.
            var AddFileIndex = 1;
            StaticForm.AddFileProgressWindow addFileProgress = new StaticForm.AddFileProgressWindow();
            try
            {
                addFileProgress.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            addFileProgress.OnCancelChanged += new Action(() => { IsCancel = true; });
            addFileProgress.SetIndexData("添加进度", fileArray[0], "正在添加中", fileArray.Count, AddFileIndex);
            // Show does not block, which lets the background loop update the window while it stays
            // open.
            addFileProgress.Show();
            List<string> AnyMsgArray = new List<string>();
            List<string> ErrorMsgArray = new List<string>();
            var tempObc = new List<_3AudioMergeItemVM>();
            // 压缩的输出格式在每行的设置中选择，新行默认 DCGS2Array 的第二项 MP3
            var tempCbxDCGS = AudioFormatHelpBase.DCGS2Array[1];
            // The volume slider and the save selection are read here on the UI thread because the
            // loop runs on a pool thread.
            var tempSlider = slider.Value;
            var tempCmbSaveSelect = CmbSaveSelect.SelectedItem as GlobalComboBox;
            Task.Factory.StartNew(() =>
            {
                foreach (var item in fileArray)
                {
                    if (IsCancel) { break; }
                    Dispatcher.Invoke(new Action(() => { addFileProgress.SetData(item, (double)AddFileIndex / (double)fileArray.Count * 100, AddFileIndex); }));
                    // A file counts as a duplicate when a row already in Obc has the same
                    // FilePath. Duplicates are gathered for WarningMessage3Show.
                    if (VM.Obc.Any(w => w.FilePath == item))
                    {
                        AnyMsgArray?.Add(item);
                        continue;
                    }
                    bool IsValidFormat;
                    // GetDecodedFilePath returns the path that is probed and later compressed,
                    // which becomes RealPath. It also sets the format flag that becomes
                    // SpecialFormat.
                    string outputFile = AudioFormatHelpBase.GetDecodedFilePath(item, out IsValidFormat);
                    if (string.IsNullOrWhiteSpace(outputFile))
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    // GetFfprobe writes a JSON file, and the second path names the file to delete
                    // afterwards. When no JSON file exists, the input is skipped without being
                    // listed in either warning.
                    var ffprobeJsonPath = FfmpegHelpBase.GetFfprobe(outputFile, out string jsonPathToDelete);
                    if (File.Exists(ffprobeJsonPath))
                    {
                        var tempHashCodeItem = SetAdd_3AudioMergeItemVM(ffprobeJsonPath, item, outputFile);
                        if (tempHashCodeItem == null)
                        {
                            ErrorMsgArray.Add(item ?? "");
                            continue;
                        }
                        // A row is rejected only when the format flag is false and bitrate, size,
                        // channels and duration are all zero or less.
                        if (IsValidFormat == false && tempHashCodeItem?.BitRate == 0 && tempHashCodeItem?.Size == 0 && tempHashCodeItem?.Channels == 0 && tempHashCodeItem?.Duration.TotalMilliseconds <= 0)
                        {
                            ErrorMsgArray.Add(item ?? "");
                            continue;
                        }
                        // SetErrorState reads this flag later to choose between 解析失败 and 压缩失败.
                        tempHashCodeItem.SpecialFormat = IsValidFormat;
                        OutputFormatHelpBase outputFormatItem = new OutputFormatHelpBase(tempCbxDCGS, null, null, null, tempSlider, tempCmbSaveSelect);
                        tempHashCodeItem.SetOutputFormatItem(outputFormatItem);
                        // SetDefaultModel reads the output format from OutputFormatItem, so it has
                        // to run after SetOutputFormatItem.
                        SetDefaultModel(tempHashCodeItem);
                        tempHashCodeItem.GetHashCodeStr();
                        tempObc.Add(tempHashCodeItem);
                        AddFileIndex++;
                        try
                        {
                            // The probe JSON is removed once the row exists, and a failed delete
                            // is ignored.
                            File.Delete(jsonPathToDelete);
                        }
                        catch
                        {
                        }
                    }
                }
            }).ContinueWith(t =>
            {
                // The continuation runs once the loop ends, whether it finished or was cancelled.
                // The new rows join Obc together on the UI thread, and then the failure list and
                // the duplicate list are shown in turn.
                Dispatcher.Invoke(new Action(() =>
                {
                    foreach (var item in tempObc)
                    {
                        VM.Obc.Add(item);
                    }
                    addFileProgress.Close();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    if (ErrorMsgArray.Count > 0)
                    {
                        WarningMessageShow(ErrorMsgArray);
                    }
                    if (AnyMsgArray.Count > 0)
                    {
                        WarningMessage3Show(AnyMsgArray);
                    }
                }));
            });
        }

        /// <summary>
        /// 新行的默认压缩方式：按文件大小，预期大小为源文件的一半（设置窗口打开时显示同样的滑块和大小）；
        /// 时长或大小未知时按比特率 128 kbps。ModelType 0（CompressionRatioModel）只输出 -q:a，不用作默认。
        /// </summary>
        private void SetDefaultModel(_3AudioMergeItemVM item)
        {
            var outFormat = item.OutputFormatItem.CbxDCGSItem;
            // A file-size model needs both a positive size and a positive duration to work out a
            // bitrate. Otherwise the row falls back to bitrate mode.
            if (item.Size > 0 && item.Duration.TotalSeconds > 0)
            {
                // For example, a 10,485,760-byte file of 240 s gets a desired size of 5,242,880
                // bytes. Times 8, over 240, over 1000 that is about 174.76, stored as "174", and
                // the box shows 5.00 MB.
                double desiredSize = item.Size * DefaultSliderValue;
                item.FileSizeTypeItem = new _3FileSizeModels()
                {
                    OutFormat = outFormat,
                    DesiredSize = desiredSize,
                    // 与 _3AudioMergeViewSetWindow.SetAudioMergeItem 相同：字节×8÷秒÷1000 = kbps
                    DesiredBitRate = ((int)(desiredSize * 8 / item.Duration.TotalSeconds / 1000)).ToString(),
                    SliderValue = DefaultSliderValue,
                    NumberTbxValue = (desiredSize / 1024 / 1024).ToString("F2"),
                };
                item.ModelType = AudioMergeModelType.FileSizeModel;
            }
            else
            {
                // The 128 value also matches the preset that the settings dialog checks by
                // default.
                item.BitRateTypeItem = new _3BitRateModels() { BitRate = 128, OutFormat = outFormat };
                item.ModelType = AudioMergeModelType.BitRate;
            }
        }

        /// <summary>
        /// 由 ffprobe 的 JSON 生成一行；出错返回 null
        /// </summary>
        private _3AudioMergeItemVM SetAdd_3AudioMergeItemVM(string json, string filePath, string realPath)
        {
            // Any exception while the row is built turns the result into null, and the caller
            // records the file as unaddable.
            _3AudioMergeItemVM _3AudioMergeItemVM = new _3AudioMergeItemVM();
            try
            {
                _3AudioMergeItemVM.RealPath = realPath;
                json = File.ReadAllText(json);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    // The whole text is lowercased before parsing. Key lookups below are therefore
                    // lowercase, and the tag values stored on the row are lowercase too.
                    json = json.ToLower();
                    var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(json);
                    // Tags are taken from the format section first. When it has none, they come
                    // from the first stream.
                    var tags = jsonObject["format"]?["tags"] ?? jsonObject["streams"]?[0]?["tags"];
                    if (tags != null)
                    {
                        // A date tag is used ahead of a year tag, and a missing tag becomes an
                        // empty string.
                        _3AudioMergeItemVM.SetAudioInformationItem((tags["title"] ?? "").ToString(), (tags["artist"] ?? "").ToString(), (tags["album"] ?? "").ToString(), (tags["date"] ?? tags["year"] ?? "").ToString(), (tags["genre"] ?? "").ToString());
                    }
                    var sizeString = jsonObject["format"]?["size"]?.ToString() ?? "0";
                    // A size that is missing or not numeric becomes 0. That feeds the zero-info
                    // check in AddFileArray and sends SetDefaultModel to bitrate mode.
                    _3AudioMergeItemVM.Size = long.TryParse(sizeString, out var size) ? size : 0;
                    // The duration is set only when the text parses, and otherwise keeps the row's
                    // initial value.
                    if (double.TryParse(jsonObject["format"]?["duration"]?.ToString() ?? "0", out var durationInSeconds))
                    {
                        _3AudioMergeItemVM.Duration = TimeSpan.FromSeconds(durationInSeconds);
                    }
                    var firstStream = jsonObject["streams"]?[0];
                    // long.Parse throws on a non-integer text such as "44100.0". The catch then
                    // returns null for the whole row.
                    _3AudioMergeItemVM.SampleRate = long.Parse(firstStream?["sample_rate"]?.ToString() ?? "0");
                    _3AudioMergeItemVM.Channels = long.Parse(firstStream?["channels"]?.ToString() ?? "0");
                    _3AudioMergeItemVM.BitRate = long.Parse(firstStream?["bit_rate"]?.ToString() ?? "0");
                }
                else
                {
                    // Empty JSON text falls back to the size on disk of the original path, with a
                    // zero duration.
                    FileInfo fileInfo = new FileInfo(filePath);
                    _3AudioMergeItemVM.Size = fileInfo.Length;
                    _3AudioMergeItemVM.Duration = new TimeSpan(0);
                }
                // The name and path shown in the list come from the original file, not from the
                // decoded RealPath.
                _3AudioMergeItemVM.FileName = Path.GetFileName(filePath);
                _3AudioMergeItemVM.FilePath = filePath;
            }
            catch (Exception)
            {
                _3AudioMergeItemVM = null;
            }
            return _3AudioMergeItemVM;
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
            // Once the warning closes, the main window is brought back to the front before the
            // mask is removed.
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

        #region 音频调节区
        /// <summary>
        /// 滑块写入音量框（整数）；音量框已是这个值时不改写，避免打断输入
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null checks cover a ValueChanged raised while InitializeComponent is still
            // building the controls. The box is rewritten only when its text can't be parsed or is
            // more than 0.5 away from the slider. For example, "100.3" is kept when the slider is
            // at 100.
            if (numberTbx != null && slider != null)
            {
                if (!double.TryParse(numberTbx.Text, out double value) || Math.Abs(value - slider.Value) > 0.5)
                {
                    numberTbx.Text = slider.Value.ToString("F0");
                }
            }
        }

        /// <summary>
        /// 音量框在 0-200 之间时带动滑块；超出范围由 NumberTextBox 失去焦点时限制
        /// </summary>
        private void numberTbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (numberTbx == null || slider == null)
            {
                return;
            }
            // An in-range value moves the slider, and the slider's handler then leaves the text
            // alone because they already match. For example, typing 150 sets the slider to 150 and
            // the text stays "150".
            if (double.TryParse(numberTbx.Text, out double value) && value >= slider.Minimum && value <= slider.Maximum && value != slider.Value)
            {
                slider.Value = value;
            }
        }

        /// <summary>
        /// 压缩时使用的音量：音量框的值，无法解析时用滑块的值，限制在 0-200
        /// </summary>
        private double GetVolume()
        {
            // For example, "250" gives the slider maximum, and text that can't be parsed, such as
            // an empty box, gives the slider's current value.
            if (!double.TryParse(numberTbx.Text, out double value))
            {
                value = slider.Value;
            }
            return Math.Max(slider.Minimum, Math.Min(slider.Maximum, value));
        }
        #endregion

        #region 开始与停止
        /// <summary>
        /// 批量开始：取选中且未在压缩的行，没有选中时取全部；检查保存路径和试用次数（与分割页相同），然后在一个后台任务中逐行压缩。
        /// </summary>
        private void BtnConversion_Click(object sender, RoutedEventArgs e)
        {
            // Rows whose box is already ticked, meaning running, are skipped. When nothing is
            // selected, every row that is not ticked is taken.
            var tempIsSelectArray = VM.Obc.Where(w => w.IsSelect && !w.IsChecked.GetValueOrDefault()).ToList();
            if (tempIsSelectArray.Count <= 0)
            {
                tempIsSelectArray = VM.Obc.Where(w => !w.IsChecked.GetValueOrDefault()).ToList();
            }
            if (tempIsSelectArray.Count <= 0)
            {
                return;
            }
            if (!SelectFileShow())
            {
                return;
            }
            // A value of "-1" skips the whole trial block. Any other value is parsed with
            // int.Parse as the number of uses so far.
            string Availability_times = FreeTimesHelperBase.GetFreeTimesData();
            if (Availability_times != "-1")
            {
                int temp_2 = 3;
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                // At three or more uses nothing starts. Choosing the VIP action returns without
                // removing the mask here.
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
                    // Choosing VIP returns at once, and the mask is left as it is.
                    if (isVIP)
                    {
                        return;
                    }
                    if (TempIsVIPOpen)
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }
                    else
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        return;
                    }
                }
                // 只允许3个转化
                temp_2 = 3 - int.Parse(Availability_times);
                tempIsSelectArray = tempIsSelectArray.Take(temp_2).ToList();
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            // With IsAllConversion set, any single start that follows counts a trial without
            // showing a dialog.
            IsAllConversion = true;
            // 转换开始
            IsConverted = true;
            BtnConversion.IsEnabled = false;
            // 任务数量
            lock (FfmpegHelpBase.lockObj)
            {
                // The count is set to the batch size, not added to. Each row's success, failure or
                // cancel lowers it, and the button unlocks at zero.
                FfmpegHelpBase.activeTasks = tempIsSelectArray.Count;
            }
            // 控件的值在界面线程读取
            double volume = GetVolume();
            var cmbSaveSelectItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            // 一个任务逐行执行，每行阻塞到 ffmpeg 结束
            Task.Factory.StartNew(() =>
            {
                foreach (var tempHashCodeItem in tempIsSelectArray)
                {
                    // Invoke waits until the row is prepared and in 开始压缩 before RunCompression
                    // reads it. Rows then run one after another on this single task.
                    Dispatcher.Invoke(new Action(() => { PrepareItem(tempHashCodeItem, volume, cmbSaveSelectItem); }));
                    RunCompression(tempHashCodeItem);
                }
            });
        }
        #endregion

        #region 保存路径选择
        /// <summary>
        /// 保存地址选择：Id 0 保存在源文件旁；Id 1 选择文件夹，校验后写入 SaveFilePath 并作为 Id -1 项放在第一位
        /// </summary>
        private void CmbSaveSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var resItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (resItem != null)
            {
                // Id 0 needs no folder of its own, so the open-folder button is hidden.
                if (resItem.Id == 0)
                {
                    BtnOpenFolder.Visibility = Visibility.Collapsed;
                }
                else if (resItem.Id == 1)
                {
                    BtnOpenFolder.Visibility = Visibility.Visible;
                    var selectPath = FileHelpBase.OpenFolder("选择音频转换存放的文件夹");
                    if (string.IsNullOrWhiteSpace(selectPath))
                    {
                        // Cancelling the picker reselects the first entry. That raises this
                        // handler again with that entry.
                        CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }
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
                    // CreateText overwrites the file at SaveFilePath, which keeps just the newest
                    // chosen folder.
                    StreamWriter st = File.CreateText(AssemblyInfoHelpBase.SaveFilePath);
                    st.WriteLine(selectPath);
                    st.Flush();
                    st.Close();
                    // Whatever entry sits first is replaced by the chosen folder as an Id -1
                    // entry. Its Note and Contents both hold the path.
                    AssemblyInfoHelpBase.SaveFilePathArray.Remove(AssemblyInfoHelpBase.SaveFilePathArray[0]);
                    GlobalComboBox comboBoxItem2 = new GlobalComboBox()
                    {
                        Id = -1,
                        Note = selectPath,
                        Contents = selectPath,
                    };
                    AssemblyInfoHelpBase.SaveFilePathArray.Insert(0, comboBoxItem2);
                    // Resetting ItemsSource makes the ComboBox show the edited list. Selecting the
                    // Id -1 entry matches neither branch, so the handler does not loop.
                    CmbSaveSelect.ItemsSource = null;
                    CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    CmbSaveSelect.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            var resItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (resItem != null)
            {
                // Contents holds the folder path for a chosen folder. For other entries, it is
                // whatever that entry stores.
                FileHelpBase.OpenFolderProcessStart(resItem.Contents);
            }
        }

        /// <summary>
        /// 开始前检查自选的保存路径（Id -1）：null 取消，false 重新绑定并选第一项后继续，true 继续
        /// </summary>
        public bool SelectFileShow()
        {
            var resItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (resItem?.Id == -1)
            {
                var tempRes = AssemblyInfoHelpBase.NoFileSaveWindow(resItem.Note);
                if (tempRes == null) { return false; }
                else if (tempRes == false)
                {
                    // On a false result the list is bound again and the first entry selected. The
                    // start then goes on with that selection.
                    CmbSaveSelect.ItemsSource = null;
                    CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    CmbSaveSelect.SelectedIndex = 0;
                }
            }
            return true;
        }
        #endregion
    }
}
