/*
 * Drives the lyric conversion page. Files reach the list through the add buttons or drag-and-drop,
 * are checked and turned into row view models on a background task, and are appended to VM.Obc on
 * the UI thread. They are then converted either all together by BtnConversion_Click or one at a
 * time through each row's 转换 checkbox. Both paths load the source with KRCLyrics, build an output
 * path from the format and save choice stored on the row, save through SaveToFileLRC or copy the
 * source, and end in the cancel, error or success handler. Those handlers share
 * FfmpegHelpBase.activeTasks and IsConverted to decide when the batch button comes back. Rows are
 * found from their buttons through the HashCodeStr bound to each Uid.
 */
using Cyleto.Globals;
using Cyleto.MoBo.CodeSupplier;
using Cyleto.MvvM.VM._6LyricsConversion;
using Cyleto.StaticForm;
using Cyleto.UserContro;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Cyleto.MvvM.View
{
    /// <summary>
    /// _6LyricsConversionUC.xaml 的交互逻辑
    /// </summary>
    public partial class _6LyricsConversionUC : UserControl
    {
        /// <summary>
        /// 歌词转换是不是转换完成的。
        /// <para>true：意思是歌词转换完成。</para>
        /// <para>false：意思是歌词转换还没开始。</para>
        /// </summary>
        public bool IsConverted
        {
            get;
            // The setter is private. BtnConversion_Click sets it to true before starting its task,
            // and the cancel, success and error handlers reset it to false once
            // FfmpegHelpBase.activeTasks drops to zero or below. CbxConversion_Checked reads it to
            // ignore row ticks raised by a running batch.
            private set;
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public _6LyricsConversionVM VM;

        /// <summary>
        /// The constructor
        /// </summary>
        public _6LyricsConversionUC()
        {
            // InitializeComponent must run first, because every named control used below
            // (listview, CbxDCGS, CmbSaveSelect, EmptyStateuc) is null until the XAML has been
            // loaded.
            this.InitializeComponent();
            this.VM = new _6LyricsConversionVM();
            // The row templates bind to _6LyricsConversionItemVM properties, because the ListView
            // gets VM.Obc as its ItemsSource right below; the VM itself is the DataContext for
            // everything else.
            this.DataContext = this.VM;

            this.listview.ItemsSource = this.VM.Obc;
            // Subscribing here keeps the empty-state panel and the count on the 全部转换 button in
            // step with every later add, remove and Clear on Obc.
            VM.Obc.CollectionChanged += Obc_CollectionChanged;

            //输出音频格式参数
            this.CbxDCGS.ItemsSource = AudioFormatHelpBase.OutLyricsFileFilterArray;

            // Index 0 is the default output format. AddFile and AddFolder copy whatever entry is
            // selected into each new row, so the format is fixed per row at the moment it is
            // added.
            this.CbxDCGS.SelectedIndex = 0;

            this.CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;

            // Assigning the index raises CmbSaveSelect_SelectionChanged, which acts on the Id of
            // that first entry.
            this.CmbSaveSelect.SelectedIndex = 0;

            //默认添加文件显示
            this.EmptyStateuc.Visibility = Visibility.Visible;
        }
        #region Obc集合的更改事件;当Obc集合有新增或者删除的时候触发事件对BtnCalculation按钮的Content进行改变或者显示
        /// <summary>
        /// Runs after every change to Obc. The visibility of EmptyStateuc and the label of
        /// BtnConversion are recomputed from the whole collection rather than from the changed
        /// items in the event, so Add, Remove and Clear are all handled the same way.
        /// </summary>
        private void Obc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                #region 对默认添加文件显示上的判断
                // Dispatcher.Invoke runs the body on the UI thread and blocks the caller until it
                // finishes, so the handler works whichever thread changed Obc.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    #region 对默认添加文件显示上的判断
                    if (this.VM.Obc != null)
                    {
                        if (this.VM.Obc?.Count > 0)
                        {
                            this.EmptyStateuc.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.EmptyStateuc.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        this.EmptyStateuc.Visibility = Visibility.Visible;
                    }
                    #endregion
                    // The label counts rows whose IsSelect is true. For example, 5 rows with 2
                    // ticked give 全部转换(2), and no ticked rows give the bare 全部转换 label.
                    if (this.VM.Obc.Where(w => w.IsSelect).Count() > 0)
                    {
                        this.BtnConversion.Content = $"全部转换({this.VM.Obc.Where(w => w.IsSelect).Count()})";
                    }
                    else
                    {
                        this.BtnConversion.Content = $"全部转换";
                    }
                }));
                #endregion
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region 下拉列表框改变事件
        private void CbxDCGS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Reacts to the save location choice by the Id of the chosen GlobalComboBox. Id 0 hides
        /// the open-folder button and Id 1 lets the user pick a folder. Any other Id, such as the
        /// -1 entry built below, changes nothing.
        /// </summary>
        private void CmbSaveSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GlobalComboBox comboboxitem = this.CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (comboboxitem != null)
            {
                if (comboboxitem.Id == 0)
                {
                    this.BtnOpenFolder.Visibility = Visibility.Collapsed;
                }
                else if (comboboxitem.Id == 1)
                {
                    this.BtnOpenFolder.Visibility = Visibility.Visible;
                    // BtnOpenFolder is shown before the folder dialog opens. Each early return below
                    // moves the selection back to index 0, which raises this handler again and,
                    // for an entry with Id 0, hides the button.
                    string folderpath = FileHelpBase.OpenFolder("选择歌词转换存放的文件夹");
                    if (string.IsNullOrWhiteSpace(folderpath))
                    {
                        this.CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }

                    #region 判断选择的文件夹是否可用
                    // The three checks run in order and stop at the first failure: path validity,
                    // access rights, then drive presence. Each failure shows a modal warning and
                    // resets the selection to index 0.
                    if (!FileHelpBase.IsValidPath(folderpath))
                    {
                        WarningMessageWindow message1 = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                        message1.ShowDialog();
                        this.CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }

                    if (!FileHelpBase.CheckFolderAccess(folderpath))
                    {
                        WarningMessageWindow message = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                        message.ShowDialog();
                        this.CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }

                    if (!FileHelpBase.CheckDriveExists(folderpath))
                    {
                        WarningMessageWindow message = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                        message.ShowDialog();
                        this.CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }

                    // The chosen folder becomes the only line of the file at
                    // AssemblyInfoHelpBase.SaveFilePath. File.CreateText replaces any earlier
                    // content, and Flush then Close release the file before the list is rebuilt.
                    StreamWriter sw = File.CreateText(AssemblyInfoHelpBase.SaveFilePath);

                    sw.WriteLine(folderpath);

                    sw.Flush();

                    sw.Close();

                    // Entry 0 of the shared list is replaced by a new entry for the chosen folder,
                    // so the list keeps its length and the picked folder sits at index 0.
                    AssemblyInfoHelpBase.SaveFilePathArray.Remove(AssemblyInfoHelpBase.SaveFilePathArray[0]);

                    GlobalComboBox item = new GlobalComboBox();
                    // Id -1 marks a user-picked folder. SelectFileShow checks entries with this Id
                    // before converting, and this handler ignores it when it is selected again.
                    // Note and Contents both hold the folder path; conversion and
                    // BtnOpenFolder_Click read Contents.
                    item.Id = -1;
                    item.Note = folderpath;
                    item.Contents = folderpath;

                    AssemblyInfoHelpBase.SaveFilePathArray.Insert(0, item);

                    // Setting ItemsSource to null and back makes the ComboBox rebuild its items
                    // from the changed list. Selecting index 0 then raises this handler with Id
                    // -1, which matches neither branch.
                    this.CmbSaveSelect.ItemsSource = null;
                    this.CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    this.CmbSaveSelect.SelectedIndex = 0;
                    #endregion
                }
            }
        }
        #endregion
        #region 全部转换按钮
        /// <summary>
        /// 全部转换按钮
        /// <para>点击这个按钮</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnConversion_Click(object sender, RoutedEventArgs e)
        {
            #region 判断数据是否存在，或则是否是已选中的数据
            // Takes rows that are ticked and not already converting; GetValueOrDefault treats a
            // null IsChecked as not converting. Example: 4 rows, 2 ticked of which 1 is running,
            // give 1 row. With no such row, every row in Obc is taken, including rows already
            // running.
            List<_6LyricsConversionItemVM> tempIsSelectArray = this.VM.Obc.Where(w => w.IsSelect && !w.IsChecked.GetValueOrDefault()).ToList();
            if (tempIsSelectArray == null || tempIsSelectArray?.Count <= 0)
            {
                //判断当前集合没有已选择的数据，那就全部转换
                tempIsSelectArray = this.VM.Obc.ToList();
            }
            // Only an empty Obc ends the click here, because the fallback above takes every row.
            if (tempIsSelectArray.Count <= 0)
            {
                return;
            }
            #endregion

            string[] tempFilNameArray = this.VM.Obc.Select(w => w.FileName).ToArray();

            GlobalComboBox CbxDCGSItem = this.CbxDCGS.SelectedItem as GlobalComboBox;

            GlobalComboBox CmbSaveSelectItem = this.CmbSaveSelect.SelectedItem as GlobalComboBox;

            string[] OutputFormatArray1 = new string[2] { CbxDCGSItem.Note, CmbSaveSelectItem.Note };

            #region 判断选择的文件夹是否可用
            // SelectFileShow may open a dialog about a user-picked save folder. A false result
            // ends the click before the member check and before any state changes.
            if (!this.SelectFileShow())
            {
                return;
            }
            #endregion

            // Conversion needs UserConfig.isreg to equal 1, and a missing config counts as not
            // registered. Non-members get NoVIPWindow, and the click ends without converting
            // anything.
            if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
            {
                #region 普通用户提示窗口
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                    bool isVIPCheck = false;
                    NoVIPWindow wd = new NoVIPWindow("再想想");
                    try
                    {
                        wd.Owner = MainWindow.Pub_Initialize;
                    }
                    catch
                    {

                    }
                    wd.VIPChangeEven += () => isVIPCheck = true;//接收VIP变化事件
                    wd.ShowDialog();
                    if (!isVIPCheck)//如果VIP变化，那么触发函数中有对遮罩进行处理，那么这里就不需要触发
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }
                    return;
                }
                #endregion
            }

            // IsConverted and the disabled button are set on the UI thread before the task starts.
            // So when the loop sets item.IsChecked = true, the row's Checked event reaches
            // CbxConversion_Checked, which returns at once instead of starting a second, single
            // conversion of the same row.
            this.IsConverted = true;

            this.BtnConversion.IsEnabled = false;
            // new Task(...).Start() runs the loop on a thread pool thread. Items are converted one
            // after another, not in parallel, and row properties are set from that thread.
            new Task(() =>
            {
                #region 线程执行
                // The counter is set to the batch size, not increased. Every shown exit of an
                // item's iteration calls the cancel, error or success handler, and each of those
                // decrements it, so the batch button returns when the count reaches zero.
                FfmpegHelpBase.activeTasks = tempIsSelectArray.Count;

                foreach (_6LyricsConversionItemVM item in tempIsSelectArray)
                {
                    // Last = true tells CbxConversion_Unchecked that a conversion marked this row,
                    // so a later uncheck is not reversed. IsChecked = true shows the row's 转换 box
                    // as ticked while it runs.
                    item.Last = true;
                    item.IsChecked = true;

                    // A new CancellationTokenSource per item is what
                    // CbxConversion_PreviewMouseLeftButtonDown cancels when the user clicks a
                    // running row's box.
                    item.Cts = new CancellationTokenSource();

                    item.LyricsConversionStateEnum = LyricsConversionStateType.开始转换;

                    if (item.Cts.IsCancellationRequested)
                    {
                        #region 取消任务
                        FfmpegHelpBase_OnCancelTheTaskChanged(item);

                        continue;
                        #endregion
                    }

                    KRCLyrics krcLyrics = new KRCLyrics();
                    KRCLyrics loadedLyrics = null;



                    try
                    {
                        if (File.Exists(item.FilePath))
                        {
                            FileHelpBase.ClearReadOnly(Path.GetDirectoryName(item.FilePath));
                        }
                        // LoadFromFile receives the source so it can see cancellation. The token
                        // is checked again right after, so a click during loading ends the item as
                        // cancelled rather than saved.
                        loadedLyrics = krcLyrics.LoadFromFile(item.FilePath, item.Cts);
                        if (item.Cts.Token.IsCancellationRequested)
                        {
                            #region 取消任务
                            FfmpegHelpBase_OnCancelTheTaskChanged(item);

                            continue;
                            #endregion
                        }

                        // A null result without an exception counts as a failed read, and the loop
                        // moves on.
                        if (loadedLyrics == null)
                        {
                            FfmpegHelpBase_OnErrorChanged(item);
                            continue;
                        }
                    }
                    catch (IOException ex)
                    {
                        // File access errors mark the row as failed and show the message, then the
                        // loop goes on to the next item.
                        FfmpegHelpBase_OnErrorChanged(item);

                        MessageBox.Show(ex.Message, "歌词转换错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // An exception whose message is exactly "Header checksum illegal" is not a
                        // failure. loadedLyrics stays null and execution continues, so the save step
                        // below copies the source file unchanged to the output path. Any other
                        // message fails the row and shows a message box.
                        if (ex.Message != "Header checksum illegal")
                        {
                            FfmpegHelpBase_OnErrorChanged(item);

                            MessageBox.Show(ex.Message, "歌词转换错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                            continue;
                        }
                    }
                    string outputPath = null;
                    try
                    {
                        // The destination comes from the save entry stored on the row when it was
                        // added, not from the current ComboBox selection. Id 0 writes next to the
                        // source file; any other Id uses the entry's Contents passed through
                        // PingOutPath.
                        if (item.OutputFormatItem.CmbSaveSelectItem.Id == 0)
                        {
                            outputPath = Path.GetDirectoryName(item.FilePath);
                        }
                        else
                        {
                            outputPath = item.OutputFormatItem.CmbSaveSelectItem.Contents;


                            outputPath = FfmpegHelpBase.PingOutPath(outputPath);
                        }

                        // If the chosen folder fails any of the three checks,
                        // AssemblyInfoHelpBase.OutDefaultPath is used instead. Either way a subfolder
                        // named 歌词转换 followed by a yyyy_MM_dd_HH_mm_ss stamp is created under it.
                        // DateTime.Now is read per item, so items finishing in different seconds go to
                        // different subfolders.
                        if (!FileHelpBase.IsValidPath(outputPath)
                            || !FileHelpBase.CheckFolderAccess(outputPath)
                            || !FileHelpBase.CheckDriveExists(outputPath))
                        {
                            outputPath = AssemblyInfoHelpBase.OutDefaultPath;

                            outputPath = Path.Combine(outputPath, $"歌词转换{DateTime.Now:yyyy_MM_dd_HH_mm_ss}");

                            if (!Directory.Exists(outputPath))
                            {
                                Directory.CreateDirectory(outputPath);
                            }
                        }
                        else
                        {
                            outputPath = Path.Combine(outputPath, $"歌词转换{DateTime.Now:yyyy_MM_dd_HH_mm_ss}");

                            if (!Directory.Exists(outputPath))
                            {
                                Directory.CreateDirectory(outputPath);
                            }
                        }


                        // The file keeps the source base name and takes the lower-cased Note of the
                        // row's stored format as its extension. Example: source D:\in\song.src with a
                        // Note of "Lrc" gives song.lrc inside the stamped folder. ReFileName then
                        // receives that full path before anything is written.
                        outputPath = Path.Combine(outputPath, Path.GetFileNameWithoutExtension(item.FilePath) + "." + item.OutputFormatItem.CbxDCGSItem.Note.ToLower());
                        outputPath = FileHelpBase.ReFileName(outputPath);


                        // loadedLyrics can be null here only after the "Header checksum illegal" case,
                        // because every other failed or null load has already moved on. In that case
                        // the source file is copied as is.
                        if (loadedLyrics != null)
                        {
                            loadedLyrics.SaveToFileLRC(outputPath);
                        }
                        else
                        {
                            File.Copy(item.FilePath, outputPath);
                        }
                    }
                    catch (Exception)
                    {
                        FfmpegHelpBase_OnErrorChanged(item);
                        continue;
                    }

                    // Progress is set to 100 before the outcome is known. Success depends only on
                    // whether the output file now exists. OutFilePath is stored before the success
                    // handler runs, so that handler can show the Open button and pass the path to
                    // NormalUserWindow.
                    item.Progress = 100d;
                    if (File.Exists(outputPath))
                    {
                        item.OutFilePath = outputPath;

                        FfmpegHelpBase_OnSuccessChanged(item);
                    }
                    else
                    {
                        FfmpegHelpBase_OnErrorChanged(item);
                    }
                }
                #endregion
            }
            ).Start();
        }
        #endregion
        #region 添加文件按钮
        /// <summary>
        /// 添加文件按钮
        /// <para>点击这个按钮，打开一个选择文件的窗口</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {
            // The dialog filter offers the lyric patterns from AudioFormatHelpBase.LyricsFilterItem
            // plus an all-files option. AddFile puts any picked file for which GetDecodedFilePath
            // returns a blank name into the error list.
            string filefilter = $@"歌词文件|{AudioFormatHelpBase.LyricsFilterItem}|所有文件|*.*";

            string[] fileArray = FileHelpBase.OpenFile("选择歌词文件", filefilter);

            // A null array means no files were chosen, and nothing is added.
            if (fileArray != null)
            {
                this.AddFile(fileArray);
            }
        }
        #endregion
        #region 添加文件夹按钮
        /// <summary>
        /// 添加文件夹按钮
        /// <para>点击这个按钮，打开一个选择文件夹的窗口</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank path means no folder was chosen. AddFolder repeats the blank check and
                // runs all the folder checks itself.
                string folderPath = FileHelpBase.OpenFolder("选择文件夹");
                if (string.IsNullOrWhiteSpace(folderPath))
                {
                    return;
                }

                this.AddFolder(folderPath);
            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion
        #region 移除选择的文件的按钮
        /// <summary>
        /// 移除选择的文件的按钮
        /// <para>点击这个按钮，如果选择的文件存在，那么就会移除选择的文件</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRemovedSelectFile_Click(object sender, RoutedEventArgs e)
        {
            #region 判断数据是否存在，或则是否是已选中的数据
            // Nothing happens when no row is ticked, so the confirm window is shown only when
            // there is something to remove.
            int selectedCount = this.VM.Obc.Where(w => w.IsSelect).Count();
            if (selectedCount <= 0)
            {
                return;
            }
            #endregion

            #region 移除歌词转换判断窗口
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

            // RemovedFileWindow gets null here, while the single-row remove passes that row's file
            // path.
            RemovedFileWindow wd = new RemovedFileWindow(null);
            try
            {
                wd.Owner = MainWindow.Pub_Initialize;
            }
            catch
            {

            }
            //点击了确定按钮
            if (wd.ShowDialog().GetValueOrDefault())
            {
                // The ticked rows are copied into a list first, because removing from Obc while
                // enumerating a query over it would change the collection being enumerated. Each
                // Remove raises Obc_CollectionChanged, which refreshes the empty state and the
                // button label.
                List<_6LyricsConversionItemVM> tempItems = this.VM.Obc.Where(w => w.IsSelect).ToList();
                foreach (_6LyricsConversionItemVM item in tempItems)
                {
                    this.VM.Obc.Remove(item);
                }
            }

            // The mask is hidden whether or not the removal was confirmed.
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            #endregion
        }
        #endregion
        #region 单个转换
        /// <summary>
        /// 单个转换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxConversion_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns at once while a batch runs, because the batch sets IsChecked on each row
                // itself and that binding update raises this event.
                if (this.IsConverted)
                {
                    return;
                }
                CheckBox cbxitem = sender as CheckBox;
                if (cbxitem != null && !string.IsNullOrWhiteSpace(cbxitem.Uid))
                {
                    #region 判断选择的文件夹是否可用
                    if (!this.SelectFileShow())
                    {
                        return;
                    }
                    #endregion

                    // The Uid holds the row's HashCodeStr through the template binding, and
                    // GetObcHashCode maps it back to the row's view model.
                    string hashcode = cbxitem.Uid;
                    _6LyricsConversionItemVM tempHashCodeItem = this.VM.GetObcHashCode(hashcode);
                    // ErrorVis is collapsed so that a marker from an earlier failure disappears
                    // when the row is converted again.
                    tempHashCodeItem.ErrorVis = Visibility.Collapsed;

                    if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                    {
                        #region 普通用户提示窗口
                        {
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                            bool isVIPCheck = false;
                            NoVIPWindow wd = new NoVIPWindow("再想想");
                            try
                            {
                                wd.Owner = MainWindow.Pub_Initialize;
                            }
                            catch
                            {

                            }
                            wd.VIPChangeEven += () => isVIPCheck = true;//接收VIP变化事件
                            wd.ShowDialog();
                            if (!isVIPCheck)//如果VIP变化，那么触发函数中有对遮罩进行处理，那么这里就不需要触发
                            {
                                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                            }

                            // Last is set to false before IsChecked is set to false, so
                            // CbxConversion_Unchecked accepts the uncheck; it restores the tick
                            // only when Last is null.
                            tempHashCodeItem.Last = false;
                            tempHashCodeItem.IsChecked = false;

                        }
                        #endregion
                    }
                    else
                    {
                        // Cts is created on the UI thread before the task starts, so a click on
                        // the box right afterwards can already cancel it.
                        tempHashCodeItem.Cts = new CancellationTokenSource();
                        this.BtnConversion.IsEnabled = false;

                        new Task(() =>
                        {
                            #region 线程执行
                            // The shared counter is increased rather than set, so a single
                            // conversion started while others run keeps the batch button disabled
                            // until every running task has reported.
                            lock (FfmpegHelpBase.lockObj)
                            {
                                FfmpegHelpBase.activeTasks++;
                            }

                            tempHashCodeItem.LyricsConversionStateEnum = LyricsConversionStateType.开始转换;

                            // The rest of this body mirrors one iteration of the batch loop, with
                            // return in place of continue.
                            if (tempHashCodeItem.Cts.IsCancellationRequested)
                            {
                                #region 取消任务
                                FfmpegHelpBase_OnCancelTheTaskChanged(tempHashCodeItem);

                                return;
                                #endregion
                            }

                            KRCLyrics krcLyrics = new KRCLyrics();
                            KRCLyrics loadedLyrics = null;



                            try
                            {
                                if (File.Exists(tempHashCodeItem.FilePath))
                                {
                                    FileHelpBase.ClearReadOnly(Path.GetDirectoryName(tempHashCodeItem.FilePath));
                                }
                                loadedLyrics = krcLyrics.LoadFromFile(tempHashCodeItem.FilePath, tempHashCodeItem.Cts);
                                if (tempHashCodeItem.Cts.Token.IsCancellationRequested)
                                {
                                    #region 取消任务
                                    FfmpegHelpBase_OnCancelTheTaskChanged(tempHashCodeItem);

                                    return;
                                    #endregion
                                }

                                if (loadedLyrics == null)
                                {
                                    FfmpegHelpBase_OnErrorChanged(tempHashCodeItem);
                                    return;
                                }
                            }
                            catch (IOException ex)
                            {
                                FfmpegHelpBase_OnErrorChanged(tempHashCodeItem);

                                MessageBox.Show(ex.Message, "歌词转换错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            catch (Exception ex)
                            {
                                if (ex.Message != "Header checksum illegal")
                                {
                                    FfmpegHelpBase_OnErrorChanged(tempHashCodeItem);

                                    MessageBox.Show(ex.Message, "歌词转换错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            string outputPath = null;
                            try
                            {
                                if (tempHashCodeItem.OutputFormatItem.CmbSaveSelectItem.Id == 0)
                                {
                                    outputPath = Path.GetDirectoryName(tempHashCodeItem.FilePath);
                                }
                                else
                                {
                                    outputPath = tempHashCodeItem.OutputFormatItem.CmbSaveSelectItem.Contents;


                                    outputPath = FfmpegHelpBase.PingOutPath(outputPath);
                                }

                                if (!FileHelpBase.IsValidPath(outputPath)
                                    || !FileHelpBase.CheckFolderAccess(outputPath)
                                    || !FileHelpBase.CheckDriveExists(outputPath))
                                {
                                    outputPath = AssemblyInfoHelpBase.OutDefaultPath;

                                    // Unlike the batch, the subfolder here is a plain 歌词转换 with no
                                    // time stamp, so repeated single conversions share one folder.
                                    // ReFileName still receives the full output path before it is
                                    // written.
                                    outputPath = Path.Combine(outputPath, "歌词转换");

                                    if (!Directory.Exists(outputPath))
                                    {
                                        Directory.CreateDirectory(outputPath);
                                    }
                                }
                                else
                                {
                                    outputPath = Path.Combine(outputPath, "歌词转换");

                                    if (!Directory.Exists(outputPath))
                                    {
                                        Directory.CreateDirectory(outputPath);
                                    }
                                }


                                outputPath = Path.Combine(outputPath, Path.GetFileNameWithoutExtension(tempHashCodeItem.FilePath) + "." + tempHashCodeItem.OutputFormatItem.CbxDCGSItem.Note.ToLower());
                                outputPath = FileHelpBase.ReFileName(outputPath);


                                if (loadedLyrics != null)
                                {
                                    loadedLyrics.SaveToFileLRC(outputPath);
                                }
                                else
                                {
                                    File.Copy(tempHashCodeItem.FilePath, outputPath);
                                }
                            }
                            catch (Exception)
                            {
                                FfmpegHelpBase_OnErrorChanged(tempHashCodeItem);
                                return;
                            }
                            tempHashCodeItem.Progress = 100d;
                            if (File.Exists(outputPath))
                            {
                                tempHashCodeItem.OutFilePath = outputPath;

                                FfmpegHelpBase_OnSuccessChanged(tempHashCodeItem);
                            }
                            else
                            {
                                FfmpegHelpBase_OnErrorChanged(tempHashCodeItem);
                            }
                            #endregion
                        }
                        ).Start();
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion
        #region 单个取消转换
        /// <summary>
        /// 只有单个转换完成以后，才转成普通按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxConversion_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseLeftButtonDown fires before the click toggles the box, so the row's
            // IsChecked still shows whether it was converting. For a running row the token is
            // cancelled, and the cancel check after loading then ends the row through the cancel
            // handler.
            CheckBox cbxitem = sender as CheckBox;
            if (cbxitem != null && !string.IsNullOrWhiteSpace(cbxitem.Uid))
            {
                string hashcode = cbxitem.Uid;
                Console.WriteLine($"PreviewMouseLeftButtonDown:{cbxitem.IsChecked}");
                _6LyricsConversionItemVM tempHashCodeItem = this.VM.GetObcHashCode(hashcode);
                new Task(() =>
                {
                    #region 线程执行
                    if (tempHashCodeItem.IsChecked.GetValueOrDefault())
                    {
                        // Cts is null after the cancel handler has cleared it, and Cancel is then
                        // skipped.
                        tempHashCodeItem.Cts?.Cancel();
                    }
                    #endregion
                }
                ).Start();
            }
        }
        #endregion
        #region 单个转换（取消转换）
        /// <summary>
        /// 只有单个转换完成以后，才转成普通按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxConversion_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cbxitem = sender as CheckBox;
            // Last is the marker the conversion paths set on the row: true for a batch, false
            // after a refused single start. When the box turns unchecked while Last is still null,
            // the tick is put back by setting IsChecked to true. In every case Last then takes the
            // box value read before that reset.
            if (cbxitem != null && !string.IsNullOrWhiteSpace(cbxitem.Uid))
            {
                string hashcode = cbxitem.Uid;
                _6LyricsConversionItemVM tempHashCodeItem = this.VM.GetObcHashCode(hashcode);
                bool? last = cbxitem.IsChecked;
                if (cbxitem.IsChecked == false && tempHashCodeItem.Last == null)
                {
                    tempHashCodeItem.IsChecked = true;
                }
                tempHashCodeItem.Last = last;
            }
        }
        #endregion
        #region 打开输出文件夹路径
        /// <summary>
        /// 单个转换完成以后，才显示按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenFileItem_Click(object sender, RoutedEventArgs e)
        {
            Button btnitem = sender as Button;
            // Opens the output location stored in OutFilePath by the last successful conversion. A
            // row missing from the list passes null through the null-conditional access.
            if (btnitem != null && !string.IsNullOrWhiteSpace(btnitem.Uid))
            {
                string hashcode = btnitem.Uid;

                FileHelpBase.OpenFolderProcessStart(VM.GetObcHashCode(hashcode)?.OutFilePath);
            }
        }
        #endregion
        #region 移除文件
        /// <summary>
        /// 单个文件移除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRemoved_Click(object sender, RoutedEventArgs e)
        {
            Button btnitem = sender as Button;
            if (btnitem != null && !string.IsNullOrWhiteSpace(btnitem.Uid))
            {
                string hashcode = btnitem.Uid;

                #region 移除歌词转换判断窗口
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                // The dialog receives the row's file path. The row is removed only when the dialog
                // returns true, and the mask is hidden either way.
                _6LyricsConversionItemVM item = this.VM.GetObcHashCode(hashcode);
                RemovedFileWindow wd = new RemovedFileWindow(item.FilePath);
                try
                {
                    wd.Owner = MainWindow.Pub_Initialize;
                }
                catch
                {

                }
                if (wd.ShowDialog().GetValueOrDefault())
                {
                    this.VM.Obc.Remove(item);
                }

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                #endregion
            }
        }
        #endregion

        #region 选择转换的列表添加
        /// <summary>
        /// 列表中的歌词转换复选框的，选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxIsSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Recounts the ticked rows across the whole list instead of adding one, so the label
            // stays correct however the box was changed.
            this.BtnConversion.Content = $"全部转换({this.VM.Obc.Where(w => w.IsSelect).Count()})";
        }
        /// <summary>
        /// 列表中的歌词转换复选框的，未选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxIsSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            // When the last tick is removed, the label drops its count. Otherwise it shows the
            // number left: for example, 3 ticked rows with one unticked give 全部转换(2).
            if (this.VM.Obc.Where(w => w.IsSelect).Count() <= 0)
            {
                this.BtnConversion.Content = $"全部转换";
            }
            else
            {
                this.BtnConversion.Content = $"全部转换({this.VM.Obc.Where(w => w.IsSelect).Count()})";
            }
        }
        #endregion

        #region 列表头的全选复选框被选中
        private void Cbxlistview_Checked(object sender, RoutedEventArgs e)
        {
            // SetObcIsSelect ticks every row, so the label then shows the full row count.
            this.VM.SetObcIsSelect(true);

            this.BtnConversion.Content = $"全部转换({this.VM.Obc.Where(w => w.IsSelect).Count()})";
        }
        /// <summary>
        /// 列表头的全选复选框被取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cbxlistview_Unchecked(object sender, RoutedEventArgs e)
        {
            // BtnRemovedFile_Click sets this header box to false before clearing, which runs this
            // handler and resets the label.
            this.VM.SetObcIsSelect(false);

            this.BtnConversion.Content = $"全部转换";
        }
        #endregion

        #region 其他判断或方法
        /// <summary>
        /// 添加文件
        /// </summary>
        /// <param name="fileArray"></param>
        public void AddFile(string[] fileArray)
        {
            #region 添加文件判断窗口

            //是否取消添加
            bool IsCancel = false;
            //错误的文件
            List<string> ErrorMsgArray = new List<string>();
            //已经存在的文件
            List<string> AnyMsgArray = new List<string>();
            // AddFile shows the mask and a non-modal progress window, scans the paths on a
            // background task, and then in a continuation adds the accepted rows to Obc on the UI
            // thread and closes the window. Cancel sets IsCancel, which the loop checks before
            // each file. Rows built before the cancel are still added.
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            int AddFileIndex = 1;
            AddFileProgressWindow addFileProgress = new AddFileProgressWindow();
            try
            {
                addFileProgress.Owner = MainWindow.Pub_Initialize;
            }
            catch
            {

            }
            addFileProgress.OnCancelChanged += delegate ()
            {
                IsCancel = true;
            };
            // The first path and the total count fill the window before the loop starts.
            addFileProgress.SetIndexData("添加进度", fileArray[0], "正在添加中", fileArray.Length, AddFileIndex);
            addFileProgress.Show();
            #endregion

            List<_6LyricsConversionItemVM> tempObc = new List<_6LyricsConversionItemVM>();

            GlobalComboBox tempCbxDCGS = this.CbxDCGS.SelectedItem as GlobalComboBox;

            GlobalComboBox tempCmbSaveSelect = this.CmbSaveSelect.SelectedItem as GlobalComboBox;

            // The lambdas share the lists and IsCancel. The lists are filled on the background
            // task and read in the continuation, which runs after the loop has ended.
            Task.Factory.StartNew(() =>
            {
                foreach (var item in fileArray)
                {
                    if (IsCancel)
                    {
                        break;
                    }
                    // Dispatcher.Invoke updates the progress window on the UI thread and waits
                    // before the file is processed. AddFileIndex grows only for added files, so
                    // skipped files repeat the index. With 3 files where the first is a duplicate,
                    // the first two both report index 1 (33.3%).
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        addFileProgress.SetData(item, (double)AddFileIndex / (double)fileArray.Length * 100d, AddFileIndex);
                    }));

                    // A path already in Obc goes to the list for WarningMessage3Show instead of
                    // being added again; Obc is read here from the background task.
                    if (this.VM.Obc.Any(w => w.FilePath == item))
                    {
                        AnyMsgArray.Add(item);
                        continue;
                    }

                    // A blank return value puts the path in the error list. isSpecialFormat is stored on
                    // the row as SpecialFormat.
                    string FileMainName = AudioFormatHelpBase.GetDecodedFilePath(item, out bool isSpecialFormat);
                    if (string.IsNullOrWhiteSpace(FileMainName))
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    FileInfo AddFileInfoItem = null;
                    try
                    {
                        // When FileInfo cannot be built, the exception message, not the path, goes
                        // into the error list.
                        AddFileInfoItem = new FileInfo(item);
                    }
                    catch (IOException IOex)
                    {
                        ErrorMsgArray.Add(IOex.Message);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        ErrorMsgArray.Add(ex.Message);
                        continue;
                    }

                    _6LyricsConversionItemVM AddHashCodeFileInfoItem = this.SetAdd_6LyricsConversionItemVM(AddFileInfoItem);


                    AddHashCodeFileInfoItem.SpecialFormat = isSpecialFormat;
                    // The format and save entries selected when AddFile started are stored on the
                    // row. Conversion later reads them from OutputFormatItem, so changing the
                    // ComboBoxes afterwards does not affect rows already in the list.
                    AddHashCodeFileInfoItem.OutputFormatItem = new OutputFormatHelpBase(tempCbxDCGS, null, null, null, 0, tempCmbSaveSelect);

                    tempObc.Add(AddHashCodeFileInfoItem);

                    AddFileIndex++;
                }
            }).ContinueWith((t) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (_6LyricsConversionItemVM item in tempObc)
                    {
                        // GetHashCodeStr runs before the row enters Obc, so HashCodeStr is ready
                        // for the Uid bindings that the row controls and GetObcHashCode depend on.
                        item.GetHashCodeStr();
                        this.VM.Obc.Add(item);
                    }
                    addFileProgress.Close();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);

                    // Warnings come after the mask is hidden. WarningMessageShow and
                    // WarningMessage3Show each show their own mask and modal window, the error
                    // list first.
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
        /// 添加文件夹
        /// </summary>
        /// <param name="tempFolderPath"></param>
        public void AddFolder(string tempFolderPath)
        {
            // AddFolder checks the folder first, showing a modal warning and returning at the
            // first failure. It then filters the folder's files by the lyric patterns and passes
            // them to the same add loop as AddFile.
            if (string.IsNullOrWhiteSpace(tempFolderPath))
            {
                return;
            }

            //是否取消添加
            bool IsCancel = false;
            //错误的文件
            List<string> ErrorMsgArray = new List<string>();
            //已经存在的文件
            List<string> AnyMsgArray = new List<string>();

            #region 判断选择的文件夹是否可用
            if (!FileHelpBase.IsValidPath(tempFolderPath))
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                WarningMessageWindow wind = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                try
                {
                    wind.Owner = MainWindow.Pub_Initialize;
                }
                catch
                {

                }
                wind.ShowDialog();

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }

            if (!FileHelpBase.CheckFolderAccess(tempFolderPath))
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                WarningMessageWindow wind = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                try
                {
                    wind.Owner = MainWindow.Pub_Initialize;
                }
                catch
                {

                }
                wind.ShowDialog();

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }

            if (!FileHelpBase.CheckDriveExists(tempFolderPath))
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                WarningMessageWindow wind = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                try
                {
                    wind.Owner = MainWindow.Pub_Initialize;
                }
                catch
                {

                }
                wind.ShowDialog();

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }
            #endregion

            List<string> tempFileArray = null;
            try
            {
                // The recursive EnumerateFiles call tests both access and emptiness over all
                // subfolders. Any exception while listing ends the add with a prompt pointing to
                // the add-file button.
                tempFileArray = Directory.EnumerateFiles(tempFolderPath, "*.*", SearchOption.AllDirectories).ToList();
            }
            catch (Exception)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                WarningMessageWindow wind = new WarningMessageWindow(WarningMessageType.Prompt, "提示", "无法访问所选文件夹", "请尝试点击“添加文件”按钮，选择这个文件夹的音频文件。");

                wind.ShowDialog();

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }
            if (tempFileArray == null || tempFileArray?.Count <= 0)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                WarningMessageWindow wind = new WarningMessageWindow(WarningMessageType.Warning, "提示", "这个文件夹没有找到音频文件。", "这个文件夹没有找到音频文件。");
                try
                {
                    wind.Owner = MainWindow.Pub_Initialize;
                }
                catch
                {

                }
                wind.ShowDialog();

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }

            // The filter string is split on ';' into one pattern per entry and passed with the
            // folder to FileHelpBase.GetFiles. An empty result shows the same warning as an empty
            // folder.
            List<string> tempFileFilterStr = $@"{AudioFormatHelpBase.LyricsFilterItem}".Split(';').ToList();

            tempFileFilterStr.ToList().ForEach(f =>
            {
                f = f.Trim('*');
            });

            List<string> fileArray = FileHelpBase.GetFiles(tempFolderPath, tempFileFilterStr.ToList());

            if (fileArray == null || fileArray?.Count <= 0)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                WarningMessageWindow wind = new WarningMessageWindow(WarningMessageType.Warning, "提示", "这个文件夹没有找到音频文件。", "这个文件夹没有找到音频文件。");
                try
                {
                    wind.Owner = MainWindow.Pub_Initialize;
                }
                catch
                {

                }
                wind.ShowDialog();

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }

            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            int AddFileIndex = 1;
            AddFileProgressWindow addFileProgress = new AddFileProgressWindow();
            try
            {
                addFileProgress.Owner = MainWindow.Pub_Initialize;
            }
            catch
            {

            }
            addFileProgress.OnCancelChanged += delegate ()
            {
                IsCancel = true;
            };
            // From here the code matches AddFile, counting with fileArray.Count instead of Length.
            addFileProgress.SetIndexData("添加进度", fileArray[0], "正在添加中", fileArray.Count, AddFileIndex);
            addFileProgress.Show();

            List<_6LyricsConversionItemVM> tempObc = new List<_6LyricsConversionItemVM>();

            GlobalComboBox tempCbxDCGS = this.CbxDCGS.SelectedItem as GlobalComboBox;

            GlobalComboBox tempCmbSaveSelect = this.CmbSaveSelect.SelectedItem as GlobalComboBox;

            Task.Factory.StartNew(() =>
            {
                foreach (string item in fileArray)
                {
                    if (IsCancel)
                    {
                        break;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        addFileProgress.SetData(item, (double)AddFileIndex / (double)fileArray.Count * 100d, AddFileIndex);
                    }));

                    if (this.VM.Obc.Any(w => w.FilePath == item))
                    {
                        AnyMsgArray.Add(item);
                        continue;
                    }

                    string FileMainName = AudioFormatHelpBase.GetDecodedFilePath(item, out bool isSpecialFormat);
                    if (string.IsNullOrWhiteSpace(FileMainName))
                    {
                        ErrorMsgArray.Add(item ?? "");
                        continue;
                    }
                    FileInfo AddFileInfoItem = null;
                    try
                    {
                        AddFileInfoItem = new FileInfo(item);
                    }
                    catch (IOException IOex)
                    {
                        ErrorMsgArray.Add(IOex.Message);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        ErrorMsgArray.Add(ex.Message);
                        continue;
                    }

                    _6LyricsConversionItemVM AddHashCodeFileInfoItem = this.SetAdd_6LyricsConversionItemVM(AddFileInfoItem);


                    AddHashCodeFileInfoItem.SpecialFormat = isSpecialFormat;
                    AddHashCodeFileInfoItem.OutputFormatItem = new OutputFormatHelpBase(tempCbxDCGS, null, null, null, 0, tempCmbSaveSelect);

                    tempObc.Add(AddHashCodeFileInfoItem);

                    AddFileIndex++;
                }
            }).ContinueWith((t) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (_6LyricsConversionItemVM item in tempObc)
                    {
                        item.GetHashCodeStr();
                        this.VM.Obc.Add(item);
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
        /// 初始化列表中一个歌词转换对象添加的列表的歌词转换对象
        /// </summary>
        /// <param name="fileInfo">文件信息</param>
        /// <returns></returns>
        public _6LyricsConversionItemVM SetAdd_6LyricsConversionItemVM(FileInfo fileInfo)
        {
            // A null FileInfo gives null and no row. Size takes the file length in bytes from
            // FileInfo.Length.
            if (fileInfo == null)
            {
                return null;
            }
            _6LyricsConversionItemVM model = new _6LyricsConversionItemVM();

            model.FilePath = fileInfo.FullName;
            model.FileName = fileInfo.Name;
            model.Size = fileInfo.Length;

            return model;
        }
        /// <summary>
        /// 显示警告窗口
        /// </summary>
        public void WarningMessageShow(List<string> listarray)
        {
            // The owner is Application.Current.MainWindow here, while the mask and activation use
            // MainWindow.Pub_Initialize. The main window is activated after the modal window
            // closes so focus goes back to it.
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            WarningMessage2Window conversionwindow = new WarningMessage2Window(listarray);
            try
            {
                conversionwindow.Owner = Application.Current.MainWindow;
            }
            catch
            {

            }
            conversionwindow.ShowDialog();
            MainWindow.Pub_Initialize.Activate();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);

        }
        /// <summary>
        /// 显示警告窗口
        /// </summary>
        public void WarningMessage3Show(List<string> listarray)
        {
            // Same flow as WarningMessageShow, with the window that lists paths already in the
            // list.
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            WarningMessage3Window conversionwindow = new WarningMessage3Window(listarray);
            try
            {
                conversionwindow.Owner = Application.Current.MainWindow;
            }
            catch
            {

            }
            conversionwindow.ShowDialog();
            MainWindow.Pub_Initialize.Activate();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);

        }

        #region 拖动文件到列表中
        #region 拖动控件
        /// <summary>
        /// 查找我们拖动的控件，是否是支持的控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                #region 判断文件是不是音频文件
                // Copy is offered only for data that IsValidAudioFile accepts against the lyric
                // patterns. Exceptions are swallowed.
                if (AudioFormatHelpBase.IsValidAudioFile(e, AudioFormatHelpBase.LyricsFilterItem))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                #endregion
            }
            catch
            {

            }
        }
        /// <summary>
        /// 查找我们拖动的控件，是否是支持的控件,移动控件的时候执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                #region 判断文件是不是音频文件
                // Repeats the DragEnter test on every move, so the cursor follows the same rule
                // while the drag stays over the control.
                if (AudioFormatHelpBase.IsValidAudioFile(e, AudioFormatHelpBase.LyricsFilterItem))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                #endregion
            }
            catch
            {

            }
        }
        /// <summary>
        /// 查找我们拖动的控件，是否是支持的控件,松开鼠标的时候执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                #region 判断文件是不是音频文件
                if (AudioFormatHelpBase.IsValidAudioFile(e, AudioFormatHelpBase.LyricsFilterItem))
                {
                    // Accepted drops go to AddFile with all dropped paths, and e.Handled is set
                    // only when there is at least one path.
                    string[] fileArray = (string[])e.Data.GetData(DataFormats.FileDrop);//这里表示文件
                    if (fileArray == null || (fileArray != null && fileArray.Length == 0))
                    {
                        return;
                    }
                    e.Handled = true;
                    this.AddFile(fileArray);
                }
                else
                {
                    // Otherwise the first dropped path is treated as a folder and added through
                    // AddFolder if it exists; other dropped paths are not read. Exceptions are
                    // swallowed, so a drop without file data does nothing.
                    string[] folderArray = (string[])e.Data.GetData(DataFormats.FileDrop);//这里表示文件
                    if (Directory.Exists(folderArray[0]))
                    {
                        this.AddFolder(folderArray[0]);
                    }
                }
                #endregion
            }
            catch
            {

            }
        }
        #endregion
        /// <summary>
        /// Runs on every ListView resize.
        /// </summary>
        private void listview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //所以我们这里要调整最后一列（预计为“文件名”）的宽度
            AdjustColumnWidths();
        }
        private void AdjustColumnWidths()
        {
            // 无论当前情况，重新调整所有列宽
            double totalFixedWidth = 0;
            // Sums the ActualWidth of every other column with a positive Width (an auto NaN width
            // fails the test) and gives TitleColumn the rest, at least 125. Example: a 600-wide
            // list with columns of 100, 160 and 200 gives 140; a 400-wide list gives -60, so 125
            // is used.
            foreach (var column in ((GridView)listview.View).Columns)
            {
                if (column != TitleColumn && column.Width > 0)
                {
                    totalFixedWidth += column.ActualWidth;
                }
            }
            double remainingWidth = listview.ActualWidth - totalFixedWidth;
            TitleColumn.Width = Math.Max(remainingWidth, 125); // 设置最小宽度为125
        }
        #endregion

        #region 
        /// <summary>
        /// 打开输出文件夹路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Opens the Contents of the selected save entry, which for a user-picked folder is its
            // path.
            GlobalComboBox comboboxitem = this.CmbSaveSelect.SelectedItem as GlobalComboBox;
            if (comboboxitem != null)
            {
                FileHelpBase.OpenFolderProcessStart(comboboxitem.Contents);
            }
        }
        #endregion
        #region 空状态UI事件
        /// <summary>
        /// 点击添加文件按钮
        /// </summary>
        private void EmptyStateuc_OnClickAddFileChanged()
        {
            // Forwards to the add-file handler. The null sender and arguments are fine, because
            // that handler does not read them.
            this.BtnAddFile_Click(null, null);
        }
        #endregion
        #region FFmepg的任务事件处理
        #region 任务被取消
        /// <summary>
        /// Runs on the conversion thread. Cts is cleared so later mouse-downs do nothing to this
        /// row. The Open button stays visible if OutFilePath holds a result from an earlier
        /// conversion.
        /// </summary>
        private void FfmpegHelpBase_OnCancelTheTaskChanged(_6LyricsConversionItemVM obj)
        {
            obj.Cts = null;
            if (string.IsNullOrWhiteSpace(obj.OutFilePath))
            {
                obj.FileItemVis = Visibility.Collapsed;
            }
            else
            {
                obj.FileItemVis = Visibility.Visible;
            }
            obj.LyricsConversionStateEnum = LyricsConversionStateType.停止转换;

            // When the shared counter reaches zero or below, IsConverted is reset and the batch
            // button is re-enabled through its Dispatcher, since this runs off the UI thread.
            // IsChecked is not changed here.
            lock (FfmpegHelpBase.lockObj)
            {
                FfmpegHelpBase.activeTasks--;
            }
            if (FfmpegHelpBase.activeTasks <= 0)
            {
                this.IsConverted = false;

                this.BtnConversion.Dispatcher.Invoke(new Action(() =>
                {
                    this.BtnConversion.IsEnabled = true;
                }));
            }

        }
        #endregion
        #region 任务成功
        private void FfmpegHelpBase_OnSuccessChanged(_6LyricsConversionItemVM obj)
        {
            string[] tempFilNameArray = this.VM.Obc.Select(w => w.FileName).ToArray();
            this.Dispatcher.Invoke(new Action(() =>
            {
                GlobalComboBox CbxDCGSItem = this.CbxDCGS.SelectedItem as GlobalComboBox;

                GlobalComboBox CmbSaveSelectItem = this.CmbSaveSelect.SelectedItem as GlobalComboBox;

                string[] OutputFormatArray1 = new string[2] { CbxDCGSItem.Note, CmbSaveSelectItem.Note };
            }));
            if (string.IsNullOrWhiteSpace(obj.OutFilePath))
            {
                obj.FileItemVis = Visibility.Collapsed;
            }
            else
            {
                obj.FileItemVis = Visibility.Visible;
            }
            lock (FfmpegHelpBase.lockObj)
            {
                FfmpegHelpBase.activeTasks--;
            }
            // IsChecked = false unticks the row's 转换 box through its binding and raises
            // CbxConversion_Unchecked.
            obj.IsChecked = false;
            obj.LyricsConversionStateEnum = LyricsConversionStateType.转换完成;

            // NormalUserWindow is shown only by the task that brings the counter to zero or below.
            // It gets the path of that last item and opens under the mask on the UI thread.
            if (FfmpegHelpBase.activeTasks <= 0)
            {
                this.IsConverted = false;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                    this.BtnConversion.IsEnabled = true;

                    NormalUserWindow wd = new NormalUserWindow(obj.OutFilePath, false);
                    try
                    {
                        wd.Owner = MainWindow.Pub_Initialize;
                    }
                    catch
                    {

                    }
                    wd.OnCloseVIPChanged += delegate ()
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    };
                    // Either button's event hides the mask itself; otherwise a false dialog result
                    // hides it after the window closes.
                    wd.OnOpenVIPChanged += delegate ()
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    };

                    bool dialogResult = wd.ShowDialog().GetValueOrDefault();
                    if (!dialogResult)
                    {
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }
                }));
            }
        }
        #endregion
        #region 任务失败
        private void FfmpegHelpBase_OnErrorChanged(_6LyricsConversionItemVM obj)
        {
            // A failed row loses its tick and progress and shows 转换失败. FileItemVis is left as it
            // was, so a result from an earlier run can still be opened.
            obj.IsChecked = false;
            obj.LyricsConversionStateEnum = LyricsConversionStateType.转换失败;
            obj.Progress = 0;

            this.Dispatcher.Invoke(new Action(() =>
            {
                string[] tempFilNameArray = this.VM.Obc.Select(w => w.FileName).ToArray();
                GlobalComboBox CbxDCGSItem = this.CbxDCGS.SelectedItem as GlobalComboBox;

                GlobalComboBox CmbSaveSelectItem = this.CmbSaveSelect.SelectedItem as GlobalComboBox;

                string[] OutputFormatArray1 = new string[2] { CbxDCGSItem.Note, CmbSaveSelectItem.Note };
            }));
            // The same counter rule as in the cancel handler re-enables the batch button when the
            // last running task ends.
            lock (FfmpegHelpBase.lockObj)
            {
                FfmpegHelpBase.activeTasks--;
            }


            if (FfmpegHelpBase.activeTasks <= 0)
            {
                this.IsConverted = false;

                this.BtnConversion.Dispatcher.Invoke(new Action(() =>
                {
                    this.BtnConversion.IsEnabled = true;
                }));
            }
        }
        #endregion
        #endregion
        #endregion
        #region 移除文件
        /// <summary>
        /// 移除文件
        /// <para>只有当列表中有歌词存在的时候才会打开移除文件</para>
        /// <para>列表中的歌词转换是没有在转换过程中才打开移除文件</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRemovedFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.VM.Obc.Count <= 0)
            {
                return;
            }
            // Clearing is refused while any row is in the 开始转换 state, so rows of running
            // conversions stay in the list.
            if (this.VM.Obc.Any(w => w.LyricsConversionStateEnum == LyricsConversionStateType.开始转换))
            {
                return;
            }
            #region 移除窗口
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

            RemovedFileWindow2 wd = new RemovedFileWindow2();
            try
            {
                wd.Owner = MainWindow.Pub_Initialize;
            }
            catch
            {

            }
            bool? result = wd.ShowDialog();
            // The mask is hidden before the result is acted on.
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            if (result.GetValueOrDefault())
            {
                // Unticking the header first runs Cbxlistview_Unchecked, which clears IsSelect on
                // every row and resets the label. Clear then raises a change that shows the
                // empty-state panel.
                this.Cbxlistview.IsChecked = false;
                this.VM.Obc?.Clear();
            }
            #endregion
        }
        #endregion

        #region 判断选择的文件夹是否可用
        /// <summary>
        /// 判断选择的文件夹是否可用
        /// <para>当选择歌词转换保存位置，指定一个文件夹的时候，并且歌词转换选择过歌词或者拖动过文件进入应用程序后，自己弹出来的</para>
        /// </summary>
        /// <returns><see langword="true"/>文件夹可用；<see langword="false"/>文件夹不可用</returns>
        public bool SelectFileShow()
        {
            // Returns false only when a user-picked save entry (Id -1) is selected and
            // NoFileSaveWindow returns null. A false result rebuilds the ComboBox from
            // SaveFilePathArray and resets it to index 0. A true result, or any other Id, keeps
            // the selection and returns true.
            GlobalComboBox comboboxitem = this.CmbSaveSelect.SelectedItem as GlobalComboBox;

            if (comboboxitem?.Id == -1)
            {
                //这里有对路径的判断
                bool? windowResult = AssemblyInfoHelpBase.NoFileSaveWindow(comboboxitem.Note);
                if (windowResult == null)
                {
                    return false;
                }
                //显示了默认信息
                if (!(bool)windowResult)
                {
                    this.CmbSaveSelect.ItemsSource = null;
                    this.CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    this.CmbSaveSelect.SelectedIndex = 0;
                }
            }
            return true;
        }
        #endregion
    }
}
