/*
 * 音频合并页：文件通过选择、文件夹或拖入添加，探测后成为 VM.Obc 中的行（按 SerialNumber 排序，可上移下移）。
 * 开始合并时，按列表顺序把每行转成指定音量的临时 .aiff（ExtractAndConvertAudioAiff），
 * 写成 concat 列表，由 ExtractAndConvertAIFFConcat 统一采样格式，ExtractAndConvertAIFF 拼成一个 .aiff，
 * 非会员再由 MergeAiffFiles 在前面加上片头，最后 ExtractAndCombinedAudio 按页面的输出设置编码成
 * “合并_<时间>.<格式>”。进度、成功、失败和取消通过 FfmpegHelpBase 的 On2* 事件回到本页。
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cyleto.Globals;
using Cyleto.MvvM.Models;
using Cyleto.MvvM.View._2AudioCombinedView;
using Cyleto.MvvM.VM._2AudioCombined;

namespace Cyleto.MvvM.View
{
    /// <summary>
    /// _2AudioCombinedViewUC.xaml 的交互逻辑
    /// </summary>
    public partial class _2AudioCombinedViewUC : UserControl
    {
        /// <summary>
        /// 列表和页面级的输出设置、标签、Cts
        /// </summary>
        private _2AudioCombinedVM VM;
        /// <summary>
        /// 合并进行中（从开始到成功、失败或取消的处理结束）
        /// </summary>
        public bool IsConverted { get; private set; }
        /// <summary>
        /// 当前合并任务的输出项；结果处理时置空，保证每次合并只处理一个结果
        /// </summary>
        private _2AudioCombinedItemVM CombinedItem;
        /// <summary>
        /// 当前合并任务按顺序使用的行
        /// </summary>
        private List<_2AudioCombinedItemVM> CombinedRows = new List<_2AudioCombinedItemVM>();
        /// <summary>
        /// 上一次合并输出的文件
        /// </summary>
        private string OutFilePath;
        /// <summary>
        /// 音量框正在改滑块时，滑块不回写音量框
        /// </summary>
        private bool IsTbxVolume;

        public _2AudioCombinedViewUC()
        {
            // InitializeComponent must run first, because every control touched below (combo
            // boxes, list, empty layer) is created by it.
            InitializeComponent();
            this.VM = new _2AudioCombinedVM();
            this.DataContext = VM;
            // 输出格式（选中时填充采样率、声道、比特率）
            CbxDCGS.ItemsSource = AudioFormatHelpBase.DCGSArray;
            // Setting the index after ItemsSource raises CbxDCGS_SelectionChanged, which fills the
            // sample rate, channel and bit rate boxes for the first format before the user sees
            // the page.
            CbxDCGS.SelectedIndex = 0;
            // 文件保存路径
            CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
            // Selecting index 0 raises CmbSaveSelect_SelectionChanged for the first save entry,
            // which decides whether the open-folder button shows.
            CmbSaveSelect.SelectedIndex = 0;
            this.listview.ItemsSource = VM.Obc;
            // The empty-state layer starts visible; Obc_CollectionChanged hides it once the list
            // gains rows.
            this.EmptyStateuc.Visibility = Visibility.Visible;
            VM.Obc.CollectionChanged += Obc_CollectionChanged;
            // 静态事件：只有合并页订阅 On2*
            FfmpegHelpBase.On2ProgressChanged += FfmpegHelpBase_On2ProgressChanged;
            FfmpegHelpBase.On2CancelTheTaskChanged += FfmpegHelpBase_On2CancelTheTaskChanged;
            FfmpegHelpBase.On2ErrorChanged += FfmpegHelpBase_On2ErrorChanged;
            FfmpegHelpBase.On2SuccessChanged += FfmpegHelpBase_On2SuccessChanged;
        }

        #region 合并结果
        /// <summary>
        /// 取走当前任务；不是当前任务或已处理过时返回 false
        /// </summary>
        private bool EndCombinedItem(_2AudioCombinedItemVM obj)
        {
            // The same lockObj guards activeTasks, so claiming the result and adjusting the task
            // count never interleave with another handler doing the same.
            lock (FfmpegHelpBase.lockObj)
            {
                // A result for an older or foreign item is rejected. For example, if CombinedAudio
                // reports a cancel and the encoder later reports an error for the same item, the
                // second call finds CombinedItem already null and returns false.
                if (obj == null || obj != CombinedItem)
                {
                    return false;
                }
                // Clearing the field both marks the result as taken and makes On2ProgressChanged
                // ignore any progress that arrives afterwards.
                CombinedItem = null;
                return true;
            }
        }

        /// <summary>
        /// 合并成功：像其他编码器成功时一样释放 FfmpegSemaphore 和 activeTasks，
        /// 非会员按合并的文件数计入试用次数，然后弹出 NormalUserWindow。
        /// </summary>
        private void FfmpegHelpBase_On2SuccessChanged(_2AudioCombinedItemVM obj)
        {
            // A false return means another handler already finished this merge, so nothing here
            // may run twice.
            if (!EndCombinedItem(obj))
            {
                return;
            }
            FfmpegHelpBase.FfmpegSemaphoreRelease(obj.HashCode);
            // Only the rows that were actually merged are marked; rows cut off by the trial limit
            // keep their trial-full state.
            foreach (var item in CombinedRows)
            {
                item.SwitchingStateEnum = SwitchingStateType.解析完成;
                // SetFreeTimesData runs once per merged row, so a merge of three rows advances the
                // stored count three times.
                FreeTimesHelperBase.SetFreeTimesData(null);
            }
            // The path is read from the finished item and kept so BtnOpenFile_Click can open it
            // later.
            OutFilePath = obj.OutFilePath;
            Dispatcher.Invoke(new Action(() =>
            {
                SetRunState(false);
                SetProgressValue(100);
                // The open-file button stays hidden when no output path was recorded.
                BtnOpenFile.Visibility = string.IsNullOrWhiteSpace(OutFilePath) ? Visibility.Collapsed : Visibility.Visible;

                // The mask stays over the main window while the dialog is open; the close and
                // open-VIP events remove it, and so does a non-true dialog result below.
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                // 转换后跳出广告弹窗
                StaticForm.NormalUserWindow normalUserWindow = new StaticForm.NormalUserWindow(OutFilePath, false);
                try
                {
                    normalUserWindow.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                normalUserWindow.OnCloseVIPChanged += new System.Action(() => { MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed); });
                normalUserWindow.OnOpenVIPChanged += new System.Action(() => { MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed); });
                if (normalUserWindow.ShowDialog() != true)
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                }
            }));
        }

        /// <summary>
        /// 合并失败：还在进行中的行标为转换失败，任务数减一，解锁开始按钮
        /// </summary>
        private void FfmpegHelpBase_On2ErrorChanged(_2AudioCombinedItemVM obj)
        {
            // As in the success handler, only the first result for the current item is handled.
            if (!EndCombinedItem(obj))
            {
                return;
            }
            // Rows still in the running state are marked failed; a row that CombinedAudio already
            // marked as a parse or convert failure keeps that mark because its state no longer
            // matches.
            foreach (var item in CombinedRows.Where(w => w.SwitchingStateEnum == SwitchingStateType.开始转换))
            {
                item.SwitchingStateEnum = SwitchingStateType.转换失败;
            }
            // 更新任务数量
            lock (FfmpegHelpBase.lockObj)
            {
                // This balances the increment in BtnConversion_Click; the success path releases
                // through FfmpegSemaphoreRelease instead.
                FfmpegHelpBase.activeTasks -= 1;
            }
            // Progress drops back to 0 so a failed merge does not leave a partly filled bar.
            Dispatcher.Invoke(new Action(() =>
            {
                SetRunState(false);
                SetProgressValue(0);
            }));
        }

        /// <summary>
        /// 停止合并：Cts 置空，行标为停止转换，任务数减一，解锁开始按钮
        /// </summary>
        private void FfmpegHelpBase_On2CancelTheTaskChanged(_2AudioCombinedItemVM obj)
        {
            // Cancels can be reported both by CombinedAudio between steps and by the encoder, and
            // only the first is handled.
            if (!EndCombinedItem(obj))
            {
                return;
            }
            // Both references point to the one token source created at start; clearing them makes
            // IsCancelRequested treat the item as cancelled and makes BtnStop_Click a no-op until
            // the next start.
            obj.Cts = null;
            VM.Cts = null;
            foreach (var item in CombinedRows.Where(w => w.SwitchingStateEnum == SwitchingStateType.开始转换))
            {
                item.SwitchingStateEnum = SwitchingStateType.停止转换;
            }
            // 更新任务数量
            lock (FfmpegHelpBase.lockObj)
            {
                FfmpegHelpBase.activeTasks -= 1;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                SetRunState(false);
                SetProgressValue(0);
            }));
        }

        /// <summary>
        /// 编码阶段的进度（50-100）；没有进行中的任务时忽略
        /// </summary>
        private void FfmpegHelpBase_On2ProgressChanged(double value)
        {
            // A null CombinedItem means no merge is running or its result was already handled, so
            // late progress values are dropped.
            if (CombinedItem == null)
            {
                return;
            }
            Dispatcher.Invoke(new Action(() => { SetProgressValue(value); }));
        }

        private void SetProgressValue(double value)
        {
            ProgressCombined.Value = value;
            // F0 rounds to a whole number, so 45.6 shows as "46%".
            TbkProgress.Text = $"{value:F0}%";
        }

        /// <summary>
        /// 进行中：开始按钮不可用，显示停止按钮
        /// </summary>
        private void SetRunState(bool isRun)
        {
            // IsConverted is the guard checked by MoveItem, the remove buttons and
            // BtnConversion_Click, so list edits are blocked while a merge runs.
            IsConverted = isRun;
            BtnConversion.IsEnabled = !isRun;
            BtnStop.Visibility = isRun ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// 空列表时显示提示层
        /// </summary>
        private void Obc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The change may be raised off the UI thread, so visibility is set through the
            // dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                this.EmptyStateuc.Visibility = VM.Obc?.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        #region 拖入文件
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // Copy is only offered when the dragged data passes the audio check; folders get
                // None here but are still handled in UserControl_Drop.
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
        /// 音频文件交给 AddFile，否则第一个路径是文件夹时交给 AddFolder
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The cast yields null when the drag holds no file list, which returns below.
                var fileArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fileArray == null || fileArray.Length == 0)
                {
                    return;
                }
                // When the drop passes the audio check, the whole array goes to AddFile; otherwise
                // only the first path is tried as a folder and the rest are ignored.
                if (AudioFormatHelpBase.IsValidAudioFile(e, AudioFormatHelpBase.AudioConversionFile))
                {
                    e.Handled = true;
                    AddFile(fileArray);
                }
                else if (Directory.Exists(fileArray[0]))
                {
                    // AddFolder does its own validity, access and drive checks before enumerating.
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
        /// 文件名列占用其他列剩下的宽度，最小125
        /// </summary>
        private void AdjustColumnWidths()
        {
            double occupiedWidth = 0;
            // Columns with width 0 are skipped, as is the title column itself; the rest are summed
            // by their rendered width.
            foreach (GridViewColumn column in ((GridView)listview.View).Columns)
            {
                if (column != TitleColumn && column.Width > 0)
                {
                    occupiedWidth += column.ActualWidth;
                }
            }
            // For a list 800 wide whose other columns take 500, the title column gets 300; if they
            // took 700, the 100 left is raised to 125 and the list scrolls horizontally.
            TitleColumn.Width = Math.Max(listview.ActualWidth - occupiedWidth, 125);
        }

        private void Cbxlistview_Checked(object sender, RoutedEventArgs e)
        {
            VM.SetObcIsSelect(true);
        }

        private void Cbxlistview_Unchecked(object sender, RoutedEventArgs e)
        {
            VM.SetObcIsSelect(false);
        }

        /// <summary>
        /// 按列表位置重新编号 1..n
        /// </summary>
        private void SetSerialNumber()
        {
            for (int i = 0; i < VM.Obc.Count; i++)
            {
                // Numbers follow the current list position, so after removing the second of four
                // rows, the rows are renumbered 1, 2, 3.
                VM.Obc[i].SerialNumber = i + 1;
            }
        }

        private void BtnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(sender, -1);
        }

        private void BtnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(sender, 1);
        }

        /// <summary>
        /// 与相邻行交换 SerialNumber，再由 VM.SetObcOrderBy 按序号重排
        /// </summary>
        private void MoveItem(object sender, int step)
        {
            // Moving is blocked during a merge because CombinedRows holds the order that is being
            // processed.
            if (IsConverted)
            {
                return;
            }
            var buttonItem = sender as Button;
            if (buttonItem == null || string.IsNullOrWhiteSpace(buttonItem.Uid))
            {
                return;
            }
            var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
            if (tempHashCodeItem == null)
            {
                return;
            }
            // The step is applied to the list position, not the serial number. With serials 1, 2,
            // 3 and the middle row moved up, target is 0, the two serials swap to 2, 1, 3, and the
            // reorder puts the moved row first.
            int target = VM.Obc.IndexOf(tempHashCodeItem) + step;
            // Moving the first row up or the last row down falls outside the list and does
            // nothing.
            if (target < 0 || target >= VM.Obc.Count)
            {
                return;
            }
            var otherItem = VM.Obc[target];
            int serialNumber = tempHashCodeItem.SerialNumber;
            tempHashCodeItem.SerialNumber = otherItem.SerialNumber;
            otherItem.SerialNumber = serialNumber;
            // The swap only changes numbers; the list position changes when SetObcOrderBy reorders
            // by them.
            VM.SetObcOrderBy();
        }

        /// <summary>
        /// 确认后移除一行
        /// </summary>
        private void BtnRemoved_Click(object sender, RoutedEventArgs e)
        {
            // Removing rows is blocked while a merge runs, for the same reason as moving them.
            if (IsConverted)
            {
                return;
            }
            var buttonItem = sender as Button;
            if (buttonItem != null &&
                    !string.IsNullOrWhiteSpace(buttonItem.Uid))
            {
                var tempHashCodeItem = VM.GetObcHashCode(buttonItem.Uid);
                if (tempHashCodeItem == null)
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
                // The row is removed and the list renumbered only when the confirm dialog returns
                // true; any other result keeps it.
                if (removedFileWindow.ShowDialog() == true)
                {
                    VM.Obc.Remove(tempHashCodeItem);
                    SetSerialNumber();
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// 移除选中的
        /// </summary>
        private void BtnRemovedSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens, not even the dialog, when no row is selected.
            if (IsConverted || VM.Obc.Where(w => w.IsSelect).Count() <= 0)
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
                // ToList takes a copy first, because removing from Obc while enumerating the Where
                // over it would throw.
                foreach (var item in VM.Obc.Where(w => w.IsSelect).ToList())
                {
                    VM.Obc.Remove(item);
                }
                SetSerialNumber();
                // With the list emptied, the select-all box is unchecked so it does not stay
                // ticked over no rows.
                if (VM.Obc.Count <= 0)
                {
                    Cbxlistview.IsChecked = false;
                }
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 清空列表（合并中不清空）
        /// </summary>
        private void BtnRemovedFile_Click(object sender, RoutedEventArgs e)
        {
            if (IsConverted || VM.Obc.Count <= 0)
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
            // The mask is removed before clearing so it goes away whether or not the user
            // confirmed.
            if (result == true)
            {
                Cbxlistview.IsChecked = false;
                VM.Obc?.Clear();
            }
        }
        #endregion

        #region 添加文件
        private void EmptyStateuc_OnClickAddFileChanged()
        {
            // The empty-state button reuses the add-file handler; null sender and args are safe
            // because BtnAddFile_Click uses neither.
            BtnAddFile_Click(null, null);
        }

        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {
            // The dialog filter has an audio entry built from AudioConversionFile followed by an
            // all-files entry.
            var filter = @"音频文件|" + AudioFormatHelpBase.AudioConversionFile + "|" + "所有文件|*.*";
            string[] fileArray = FileHelpBase.OpenFile("选择音频文件", filter);
            // A null result means the dialog was cancelled.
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
        /// 添加文件（选择、拖入、MainWindow 转来的拖入）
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
        /// 检查文件夹后，把其中的音频文件按 AddFile 同样的方式添加
        /// </summary>
        public void AddFolder(string tempFolderPath)
        {
            if (string.IsNullOrWhiteSpace(tempFolderPath))
            { return; }
            if (!FileHelpBase.IsValidPath(tempFolderPath))
            {
                ShowWarningMessage(WarningMessageType.Warning, "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                return;
            }
            if (!FileHelpBase.CheckFolderAccess(tempFolderPath))
            {
                ShowWarningMessage(WarningMessageType.Warning, "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                return;
            }
            if (!FileHelpBase.CheckDriveExists(tempFolderPath))
            {
                ShowWarningMessage(WarningMessageType.Warning, "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                return;
            }
            List<string> allFiles = null;
            try
            {
                // Enumerating every file recursively serves as an access check; any exception ends
                // the add with a prompt.
                allFiles = Directory.EnumerateFiles(tempFolderPath, "*.*", SearchOption.AllDirectories).ToList();
            }
            catch (Exception)
            {
                ShowWarningMessage(WarningMessageType.Prompt, "无法访问所选文件夹", "请尝试点击“添加文件”按钮，选择这个文件夹的音频文件。");
                return;
            }
            // The patterns are split on semicolons, so a filter holding two patterns becomes a
            // two-item list for GetFiles.
            var filterArray = AudioFormatHelpBase.AudioConversionFile.Split(';').ToList();
            // GetFiles is only called when the folder holds at least one file of any kind;
            // otherwise the list stays null and the warning below appears.
            List<string> fileArray = allFiles?.Count > 0 ? FileHelpBase.GetFiles(tempFolderPath, filterArray) : null;
            if (fileArray == null || fileArray?.Count <= 0)
            {
                ShowWarningMessage(WarningMessageType.Warning, "这个文件夹没有找到音频文件。", "这个文件夹没有找到音频文件。");
                return;
            }
            AddFileArray(fileArray);
        }

        /// <summary>
        /// 后台逐个解码（GetDecodedFilePath）、探测（GetFfprobe）成行；重复的和不能添加的文件结束后提示。
        /// 新行排在列表最后，序号接在后面。
        /// </summary>
        private void AddFileArray(List<string> fileArray)
        {
            // IsCancel is set from the UI thread by the progress window and read by the background
            // loop at the top of each file, so a cancel stops before the next file, not in the
            // middle of one.
            bool IsCancel = false;
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            var AddFileIndex = 1;
            StaticForm.AddFileProgressWindow addFileProgress = new StaticForm.AddFileProgressWindow();
            try
            {
                addFileProgress.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            // The first file and the total are shown before the loop starts, so the window is
            // never blank.
            addFileProgress.OnCancelChanged += new Action(() => { IsCancel = true; });
            addFileProgress.SetIndexData("添加进度", fileArray[0], "正在添加中", fileArray.Count, AddFileIndex);
            addFileProgress.Show();
            List<string> DuplicateMsgArray = new List<string>();
            List<string> ErrorMsgArray = new List<string>();
            var tempObc = new List<_2AudioCombinedItemVM>();
            // Probing runs off the UI thread; progress updates go through Dispatcher.Invoke, and
            // new rows are collected in tempObc and only added to Obc in the continuation.
            Task.Factory.StartNew(() =>
            {
                foreach (var item in fileArray)
                {
                    // On cancel the loop stops, but the rows already probed are still added by the
                    // continuation.
                    if (IsCancel) { break; }
                    Dispatcher.Invoke(new Action(() => { addFileProgress.SetData(item, (double)AddFileIndex / fileArray.Count * 100, AddFileIndex); }));
                    // A file already in the list by the same path is reported as a duplicate and
                    // not probed again.
                    if (VM.Obc.Any(w => w.FilePath == item))
                    {
                        DuplicateMsgArray.Add(item);
                        continue;
                    }
                    // An empty decoded path means the file cannot be prepared, so it goes to the
                    // error list.
                    string outputFile = AudioFormatHelpBase.GetDecodedFilePath(item, out bool IsValidFormat);
                    if (string.IsNullOrWhiteSpace(outputFile))
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    // A file whose probe JSON does not exist falls through without being added or
                    // reported in either list.
                    var ffprobeJsonPath = FfmpegHelpBase.GetFfprobe(outputFile, out string jsonPathToDelete);
                    if (File.Exists(ffprobeJsonPath))
                    {
                        var tempHashCodeItem = SetAdd_2AudioCombinedItemVM(ffprobeJsonPath, item, outputFile);
                        // A row is rejected when parsing failed, or when the format check failed
                        // and the probe found no bit rate, size, channels or duration; a file
                        // passing the format check is kept even with all zeros.
                        if (tempHashCodeItem == null ||
                            (IsValidFormat == false && tempHashCodeItem.BitRate == 0 && tempHashCodeItem.Size == 0 && tempHashCodeItem.Channels == 0 && tempHashCodeItem.Duration.TotalMilliseconds <= 0))
                        {
                            ErrorMsgArray.Add(item ?? "");
                            continue;
                        }
                        // SpecialFormat later decides whether a failed conversion in CombinedAudio
                        // is shown as a parse failure or a convert failure.
                        tempHashCodeItem.SpecialFormat = IsValidFormat;
                        tempHashCodeItem.SwitchingStateEnum = SwitchingStateType.未开始;
                        tempHashCodeItem.GetHashCodeStr();
                        tempObc.Add(tempHashCodeItem);
                        // AddFileIndex only grows on success, so after duplicates or errors the
                        // shown count lags behind the files already examined.
                        AddFileIndex++;
                        try
                        {
                            File.Delete(jsonPathToDelete);
                        }
                        catch { }
                    }
                }
            }).ContinueWith(t =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // New rows are numbered after the highest existing serial; with a maximum of 5
                    // and three new rows they get 6, 7 and 8.
                    int serialNumber = VM.Obc.Count > 0 ? VM.Obc.Max(w => w.SerialNumber) : 0;
                    foreach (var item in tempObc)
                    {
                        item.SerialNumber = ++serialNumber;
                        VM.Obc.Add(item);
                    }
                    addFileProgress.Close();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    // The error dialog is shown before the duplicate dialog, and each only when
                    // its list is non-empty.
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
        /// 由 ffprobe 的 JSON 生成一行：大小、时长、采样率、声道、比特率；出错返回 null
        /// </summary>
        private _2AudioCombinedItemVM SetAdd_2AudioCombinedItemVM(string json, string filePath, string realPath)
        {
            _2AudioCombinedItemVM itemVM = new _2AudioCombinedItemVM();
            try
            {
                itemVM.RealPath = realPath;
                json = File.ReadAllText(json);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    // The whole text is lowercased so the lowercase key lookups below match; the
                    // numeric values are unchanged by it.
                    var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(json.ToLower());
                    var sizeString = jsonObject["format"]?["size"]?.ToString() ?? "0";
                    itemVM.Size = long.TryParse(sizeString, out var size) ? size : 0;
                    if (double.TryParse(jsonObject["format"]?["duration"]?.ToString() ?? "0", out var durationInSeconds))
                    {
                        itemVM.Duration = TimeSpan.FromSeconds(durationInSeconds);
                    }
                    // Only the first stream is read; missing keys fall back to "0", while a value
                    // that is not a whole number makes long.Parse throw and the catch return null.
                    var firstStream = jsonObject["streams"]?[0];
                    itemVM.SampleRate = long.Parse(firstStream?["sample_rate"]?.ToString() ?? "0");
                    itemVM.Channels = long.Parse(firstStream?["channels"]?.ToString() ?? "0");
                    itemVM.BitRate = long.Parse(firstStream?["bit_rate"]?.ToString() ?? "0");
                }
                else
                {
                    // With empty JSON the size comes from the file on disk and the duration is
                    // zero.
                    FileInfo fileInfo = new FileInfo(filePath);
                    itemVM.Size = fileInfo.Length;
                    itemVM.Duration = new TimeSpan(0);
                }
                itemVM.FileName = Path.GetFileName(filePath);
                itemVM.FilePath = filePath;
            }
            catch (Exception)
            {
                // Any failure, including a missing file or bad JSON, returns null, which
                // AddFileArray counts as an error.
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
            // The main window is activated again after the dialog so focus returns to it.
            MainWindow.Pub_Initialize.Activate();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }

        /// <summary>
        /// 已在列表中的文件提示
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

        private void ShowWarningMessage(WarningMessageType warningMessageType, string messageTitle, string messageText)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            StaticForm.WarningMessageWindow wm = new StaticForm.WarningMessageWindow(warningMessageType, "提示", messageTitle, messageText);
            try
            {
                wm.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            wm.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }
        #endregion

        #region 格式设定区
        /// <summary>
        /// 按格式填充采样率、声道、比特率：前两项默认与源文件相同，比特率默认最后一项
        /// </summary>
        private void CbxDCGS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CbxDCGS.SelectedIndex < 0)
            {
                return;
            }
            AudioFormatHelpBase.GetDCGSArray(CbxDCGS.SelectedIndex, out List<GlobalComboBox> cylArray, out List<GlobalComboBox> sdArray, out List<GlobalComboBox> zlArray);
            // Clearing ItemsSource before assigning forces the combo to rebuild even if the helper
            // returns the same list instance.
            CbxCYL.ItemsSource = null;
            CbxCYL.ItemsSource = cylArray;
            CbxSD.ItemsSource = null;
            CbxSD.ItemsSource = sdArray;
            CbxZL.ItemsSource = null;
            CbxZL.ItemsSource = zlArray;
            CbxCYL.SelectedIndex = 0;
            CbxSD.SelectedIndex = 0;
            // Bit rate picks the last entry, so a list of five bit rates selects index 4.
            CbxZL.SelectedIndex = zlArray.Count - 1;
        }

        /// <summary>
        /// 标签：编辑合并结果的标签（页面级 VM.AudioInformationItem）
        /// </summary>
        private void BtnInformation_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            AudioInformation2Window audioInformationWindow = new(VM.GetAudioInformationItem());
            try
            {
                audioInformationWindow.Owner = Application.Current.MainWindow;
            }
            catch { }
            // Only the Save button raises OnSaveChanged; closing with the close button leaves the
            // page-level tag information as it was.
            audioInformationWindow.OnSaveChanged += new Action<AudioFileInformationModels>((AudioFileInformationModels s) =>
            {
                VM.SetAudioInformationItem(s.Title, s.Artist, s.Album, s.Year, s.Genre);
            });
            audioInformationWindow.ShowDialog();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }
        #endregion

        #region 音频调节区
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // IsTbxVolume is true while numberTbx_TextChanged sets the slider, which stops the
            // slider from rewriting the text the user is typing.
            if (numberTbx != null && slider != null && !IsTbxVolume)
            {
                numberTbx.Text = slider.Value.ToString("F0");
            }
        }

        /// <summary>
        /// 音量框的数值（0-200）同步到滑块；开始合并时读取滑块的值
        /// </summary>
        private void numberTbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (slider == null || numberTbx == null)
            {
                return;
            }
            // Text that does not parse leaves the slider where it is.
            if (double.TryParse(numberTbx.Text, out double value))
            {
                IsTbxVolume = true;
                // Values are clamped, so typing 250 moves the slider to 200 while the box still
                // shows 250.
                slider.Value = Math.Max(0, Math.Min(200, value));
                IsTbxVolume = false;
            }
        }
        #endregion

        #region 开始与停止
        /// <summary>
        /// 开始合并：按序号取全部行，检查保存路径，非会员走试用限制（超出的行标为试用已满），
        /// 由页面设置生成输出项，然后在后台按顺序合并成一个文件。
        /// </summary>
        private void BtnConversion_Click(object sender, RoutedEventArgs e)
        {
            if (IsConverted)
            {
                return;
            }
            // All rows take part in list order, not only the selected ones.
            var tempIsSelectArray = VM.Obc.OrderBy(w => w.SerialNumber).ToList();
            // A merge needs at least two rows before the trial limit is applied.
            if (tempIsSelectArray.Count < 2)
            {
                ShowWarningMessage(WarningMessageType.Prompt, "请至少添加两个音频文件。", "请至少添加两个音频文件。");
                return;
            }
            // SelectFileShow returns false only when the custom save folder is missing and the
            // user cancels.
            if (!SelectFileShow())
            {
                return;
            }
            // States from an earlier run are reset before any trial marking below.
            foreach (var item in tempIsSelectArray)
            {
                item.SwitchingStateEnum = SwitchingStateType.未开始;
            }
            // "-1" 为会员；否则为已使用的试用次数
            string Availability_times = FreeTimesHelperBase.GetFreeTimesData();
            if (Availability_times != "-1")
            {
                int temp_2 = 3;
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                // With three or more uses recorded, no merge runs: every row is marked trial-full
                // and the method returns.
                if (int.Parse(Availability_times) >= temp_2)
                {
                    // 次数超出3个
                    // 切换到VIP页面弹窗
                    foreach (var item in tempIsSelectArray)
                    {
                        item.SwitchingStateEnum = SwitchingStateType.试用已满;
                    }
                    // If the VIP choice was taken, the mask is left visible here and only removed
                    // when the user declined.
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
                    // Choosing VIP also ends the start, with the mask left visible.
                    if (isVIP)
                    {
                        return;
                    }
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    // Closing the dialog without choosing to continue ends the start.
                    if (!TempIsVIPOpen)
                    {
                        return;
                    }
                }
                // 只允许3个转化：超出的行不参与合并
                temp_2 = 3 - int.Parse(Availability_times);
                // The remaining allowance caps the row count: with one use recorded, temp_2 is 2,
                // the first two rows are merged and the rest are marked trial-full.
                foreach (var item in tempIsSelectArray.Skip(temp_2))
                {
                    item.SwitchingStateEnum = SwitchingStateType.试用已满;
                }
                tempIsSelectArray = tempIsSelectArray.Take(temp_2).ToList();
            }
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);

            // 页面级输出设置和合并输出项
            VM.SetOutputFormatItem(CbxDCGS.SelectedItem as GlobalComboBox, CbxCYL.SelectedItem as GlobalComboBox, CbxZL.SelectedItem as GlobalComboBox,
                CbxSD.SelectedItem as GlobalComboBox, CmbSaveSelect.SelectedItem as GlobalComboBox, slider.Value);
            // One token source is shared by the page and the output item, so BtnStop_Click
            // cancelling VM.Cts is seen through itemVM.Cts in IsCancelRequested.
            VM.Cts = new();
            // The first row is taken after the trial cut, so its folder and parameters are the
            // ones used.
            var firstItem = tempIsSelectArray[0];
            var combinedItem = new _2AudioCombinedItemVM()
            {
                FileName = "合并",
                // “原文件夹”保存在第一个文件旁边；“与源文件相同”取第一个文件的参数
                FilePath = firstItem.FilePath,
                SampleRate = firstItem.SampleRate,
                Channels = firstItem.Channels,
                BitRate = firstItem.BitRate,
                Duration = TimeSpan.FromTicks(tempIsSelectArray.Sum(w => w.Duration.Ticks)),
                AudioInformationItem = VM.GetAudioInformationItem(),
                Cts = VM.Cts,
            };
            combinedItem.SetOutputFormatItem(VM.GetOutputFormatItem());
            combinedItem.GetHashCodeStr();
            // The user counts as a member only when UserConfig exists and isreg is 1.
            bool isVIPUser = !(AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1);

            // The rows and the item must be stored before the task starts, so results raised by
            // the task pass the check in EndCombinedItem.
            CombinedRows = tempIsSelectArray;
            CombinedItem = combinedItem;
            OutFilePath = null;
            BtnOpenFile.Visibility = Visibility.Collapsed;
            // Blocking the start button before the task runs stops a second click from starting a
            // parallel merge.
            SetRunState(true);
            SetProgressValue(0);
            // 任务数量
            lock (FfmpegHelpBase.lockObj)
            {
                // The increment is undone by the error or cancel handler, or by the semaphore
                // release on success.
                FfmpegHelpBase.activeTasks += 1;
            }
            foreach (var item in tempIsSelectArray)
            {
                item.SwitchingStateEnum = SwitchingStateType.开始转换;
            }
            // CombinedAudio runs off the UI thread and reports back only through the handlers and
            // dispatched progress.
            Task.Factory.StartNew(() => CombinedAudio(combinedItem, tempIsSelectArray, isVIPUser));
        }

        /// <summary>
        /// 停止合并
        /// </summary>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            // The null check covers a stop after the cancel handler has already cleared the token
            // source.
            VM.Cts?.Cancel();
        }

        private static bool IsCancelRequested(_2AudioCombinedItemVM itemVM)
        {
            // A null token source counts as cancelled, which is the state after the cancel handler
            // has run.
            return itemVM.Cts == null || itemVM.Cts.IsCancellationRequested;
        }

        /// <summary>
        /// 后台合并：临时文件放在 AiffFilePath\Combined\<HashCode>（ExtractAndConvertAIFFConcat 会删除该文件夹中
        /// converted_ 以外的文件，所以单独一个文件夹），文件按序号命名，concat 列表不含引号等特殊字符。
        /// 1. 每行 ExtractAndConvertAudioAiff 转成指定音量的 n.aiff（0-40%）
        /// 2. 写 concat 列表 “file '路径'”
        /// 3. ExtractAndConvertAIFFConcat 统一为 44100Hz/双声道/16位（45%）
        /// 4. ExtractAndConvertAIFF 拼成 joined.aiff；非会员由 MergeAiffFiles 在前面加上片头（50%）
        /// 5. ExtractAndCombinedAudio 编码为最终格式（50-100%，结果由 On2* 事件处理）
        /// </summary>
        private void CombinedAudio(_2AudioCombinedItemVM itemVM, List<_2AudioCombinedItemVM> rows, bool isVIPUser)
        {
            // The folder name comes from the output item's hash, so each merge works in its own
            // folder.
            string tempFolder = Path.Combine(AssemblyInfoHelpBase.AiffFilePath, "Combined", itemVM.HashCode);
            try
            {
                Directory.CreateDirectory(tempFolder);
                List<string> listLines = new List<string>();
                for (int i = 0; i < rows.Count; i++)
                {
                    // Cancellation is checked before each row, so a stop takes effect at the next
                    // file, not inside a conversion.
                    if (IsCancelRequested(itemVM))
                    {
                        FfmpegHelpBase_On2CancelTheTaskChanged(itemVM);
                        return;
                    }
                    // Files are named by position, so 1.aiff, 2.aiff and so on follow the merge
                    // order.
                    string aiffFilePath = Path.Combine(tempFolder, $"{i + 1}.aiff");
                    int outCode = FfmpegHelpBase.ExtractAndConvertAudioAiff(rows[i].RealPath, aiffFilePath, itemVM.HashCode, itemVM.OutputFormatItem.Volume);
                    // A non-zero exit or a missing output ends the whole merge at this row.
                    if (outCode != 0 || !File.Exists(aiffFilePath))
                    {
                        // The failing row is marked first; the error handler then marks the other
                        // running rows as failed.
                        rows[i].SwitchingStateEnum = rows[i].SpecialFormat ? SwitchingStateType.解析失败 : SwitchingStateType.转换失败;
                        FfmpegHelpBase_On2ErrorChanged(itemVM);
                        return;
                    }
                    // Single quotes are escaped in the concat style, closing the quote, adding an
                    // escaped quote and reopening it, so a folder containing a quote still forms
                    // one valid path.
                    listLines.Add($"file '{aiffFilePath.Replace("'", "'\\''")}'");
                    // Conversion covers the first 40 percent evenly: with four rows the bar moves
                    // to 10, 20, 30 and 40.
                    double value = (i + 1) * 40.0 / rows.Count;
                    Dispatcher.Invoke(new Action(() => { SetProgressValue(value); }));
                }
                string listFilePath = Path.Combine(tempFolder, "list.txt");
                // The list is written without a byte order mark, so the first line begins directly
                // with the file directive.
                File.WriteAllLines(listFilePath, listLines, new UTF8Encoding(false));
                if (IsCancelRequested(itemVM))
                {
                    FfmpegHelpBase_On2CancelTheTaskChanged(itemVM);
                    return;
                }
                // The concat step reads the same list file; its non-zero result is treated as a
                // failure.
                if (FfmpegHelpBase.ExtractAndConvertAIFFConcat(listFilePath) != 0)
                {
                    FfmpegHelpBase_On2ErrorChanged(itemVM);
                    return;
                }
                Dispatcher.Invoke(new Action(() => { SetProgressValue(45); }));
                if (IsCancelRequested(itemVM))
                {
                    FfmpegHelpBase_On2CancelTheTaskChanged(itemVM);
                    return;
                }
                string joinedFilePath = Path.Combine(tempFolder, "joined.aiff");
                // The joined file must exist as well as the call returning 0.
                if (FfmpegHelpBase.ExtractAndConvertAIFF(listFilePath, joinedFilePath) != 0 || !File.Exists(joinedFilePath))
                {
                    FfmpegHelpBase_On2ErrorChanged(itemVM);
                    return;
                }
                if (!isVIPUser)
                {
                    // 非会员：MergeAiffFiles 把片头放在最前面（ExtractAndCombinedAudio 自己不加）
                    string mergedFilePath = Path.Combine(tempFolder, "merged.wav");
                    if (FfmpegHelpBase.MergeAiffFiles(joinedFilePath, mergedFilePath) != 0)
                    {
                        FfmpegHelpBase_On2ErrorChanged(itemVM);
                        return;
                    }
                    // From here on the merged file stands in for the joined one, so the final
                    // encode uses the version with the intro.
                    joinedFilePath = mergedFilePath;
                }
                Dispatcher.Invoke(new Action(() => { SetProgressValue(50); }));
                if (IsCancelRequested(itemVM))
                {
                    FfmpegHelpBase_On2CancelTheTaskChanged(itemVM);
                    return;
                }
                // 等到 ffmpeg 结束或取消；结果由 On2SuccessChanged / On2ErrorChanged / On2CancelTheTaskChanged 处理
                FfmpegHelpBase.ExtractAndCombinedAudio(itemVM, joinedFilePath);
            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged and reported as an error, which still
                // releases the task count and unlocks the start button.
                LogHelpBase.LogException(ex, "error_log");
                FfmpegHelpBase_On2ErrorChanged(itemVM);
            }
            finally
            {
                try
                {
                    // The temporary folder is removed on every path, including success, failure
                    // and cancel; a failed delete is ignored.
                    Directory.Delete(tempFolder, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// 打开合并后的文件
        /// </summary>
        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Before any merge has finished, the first save entry's folder is opened instead.
            FileHelpBase.OpenFolderProcessStart(string.IsNullOrWhiteSpace(OutFilePath) ? AssemblyInfoHelpBase.SaveFilePathArray[0]?.Note : OutFilePath);
        }
        #endregion

        #region 保存路径选择
        /// <summary>
        /// 保存地址选择：Id 1 选择文件夹，检查后写入 SaveFilePath，成为第一项（Id -1）
        /// </summary>
        private void CmbSaveSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var resItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (resItem != null)
            {
                // Id 0 hides the open-folder button; other ids not handled here leave it as it is.
                if (resItem.Id == 0)
                {
                    BtnOpenFolder.Visibility = Visibility.Collapsed;
                }
                else if (resItem.Id == 1)
                {
                    BtnOpenFolder.Visibility = Visibility.Visible;
                    var selectPath = FileHelpBase.OpenFolder("选择音频转换存放的文件夹");
                    // A cancelled dialog or any failed check sets the selection back to index 0,
                    // which raises this handler again for the first entry.
                    if (string.IsNullOrWhiteSpace(selectPath))
                    {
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
                    // The chosen folder is written as the only line of the SaveFilePath file.
                    StreamWriter st = File.CreateText(AssemblyInfoHelpBase.SaveFilePath);
                    st.WriteLine(selectPath);
                    st.Flush();
                    st.Close();
                    // The first entry is replaced, so only one custom folder entry exists at a
                    // time.
                    AssemblyInfoHelpBase.SaveFilePathArray.Remove(AssemblyInfoHelpBase.SaveFilePathArray[0]);
                    GlobalComboBox folderItem = new GlobalComboBox()
                    {
                        Id = -1,
                        Note = selectPath,
                        Contents = selectPath,
                    };
                    // The new entry has Id -1, which this handler ignores when selecting it below
                    // and which SelectFileShow checks before a merge.
                    AssemblyInfoHelpBase.SaveFilePathArray.Insert(0, folderItem);
                    CmbSaveSelect.ItemsSource = null;
                    CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    // After the reset, index 0 is the new folder, and BtnOpenFolder stays visible
                    // from the Id 1 branch.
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
                FileHelpBase.OpenFolderProcessStart(resItem.Contents);
            }
        }

        /// <summary>
        /// 合并前检查：自定义文件夹（Id -1）不存在时询问；null 取消合并，false 恢复为第一项后继续
        /// </summary>
        public bool SelectFileShow()
        {
            var resItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (resItem?.Id == -1)
            {
                // The dialog is only shown for the custom folder entry; other entries pass
                // straight through.
                var tempRes = AssemblyInfoHelpBase.NoFileSaveWindow(resItem.Note);
                // A null result cancels the start; false rebuilds the list and selects its first
                // entry, then the merge continues.
                if (tempRes == null) { return false; }
                else if (tempRes == false)
                {
                    CmbSaveSelect.ItemsSource = null;
                    CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    CmbSaveSelect.SelectedIndex = 0;
                }
            }
            // True is returned both when no check was needed and when the user chose to continue.
            return true;
        }
        #endregion
    }
}
