/*
 * Lets the user pick an output format, its dependent options, a volume and a save folder, then
 * writes those choices back into an OutputFormatHelpBase supplied by the caller. The caller first
 * calls SetCbxFormat with the current settings. That call drives the format combo, whose
 * SelectionChanged handler refills the three dependent combos, and then restores each selection.
 * Either bottom button copies the controls back into that same object, raises its event with it,
 * and closes the dialog. The slider and number box mirror each other, and choosing the special
 * save entry opens a folder picker whose result replaces the first entry of the save list.
 */
using Cyleto.Globals;
using Cyleto.UI.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Cyleto.MvvM.View._1AudioConversionView
{
    /// <summary>
    /// SetOutputFormatItemWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetWindow : Window
    {
        /// <summary>
        /// Option lists for the dependent combos, rebuilt each time the format selection changes.
        /// </summary>
        private List<GlobalComboBox> _cylArray;
        private List<GlobalComboBox> _sdArray;
        private List<GlobalComboBox> _zlArray;

        /// <summary>
        /// Save-location entries shown in CmbSaveSelect; slot 0 holds the current folder and is
        /// replaced when the user picks another.
        /// </summary>
        private List<GlobalComboBox> _saveFilePathArray;

        /// <summary>
        /// Both events carry the updated settings object; SaveSet is raised by BtnSaveSet and
        /// Conversion by BtnConversion.
        /// </summary>
        public event Action<OutputFormatHelpBase> OnSaveSetChange;
        public event Action<OutputFormatHelpBase> OnConversionChange;

        /// <summary>
        /// The object passed to SetCbxFormat; it is edited in place, so the buttons throw a
        /// NullReferenceException if SetCbxFormat was never called.
        /// </summary>
        private OutputFormatHelpBase _sourceFormatHelpBase = null;

        public SetWindow()
        {
            InitializeComponent();
            Loaded += SetWindow_Loaded;

            CbxDCGS.ItemsSource = AudioFormatHelpBase.DCGSArray;
            // Selecting index 0 raises CbxDCGS_SelectionChanged, so the dependent combos are
            // filled before the window shows.
            CbxDCGS.SelectedIndex = 0;

            _saveFilePathArray = AssemblyInfoHelpBase.SaveFilePathArray;
            CmbSaveSelect.ItemsSource = _saveFilePathArray;
            CmbSaveSelect.SelectedIndex = 0;
        }

        private void SetWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this, 0);
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CbxDCGS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fills the three dependent combos for the chosen format and applies defaults: first
            // entry for CbxCYL and CbxSD, last entry for CbxZL.
            var formatIndex = CbxDCGS.SelectedIndex;
            int cyl = 0;
            int sd = 0;
            int zl = 0;

            AudioFormatHelpBase.GetDCGSArray(formatIndex, out _cylArray, out _sdArray, out _zlArray);

            cyl = 0;
            sd = 0;
            // With an empty _zlArray this becomes -1, which leaves CbxZL with no selection.
            zl = _zlArray.Count - 1;

            // Clearing ItemsSource first makes the ComboBox rebuild even when GetDCGSArray hands
            // back the same list instance.
            CbxCYL.ItemsSource = null;
            CbxCYL.ItemsSource = _cylArray;
            CbxSD.ItemsSource = null;
            CbxSD.ItemsSource = _sdArray;
            CbxZL.ItemsSource = null;
            CbxZL.ItemsSource = _zlArray;

            CbxCYL.SelectedIndex = cyl;
            CbxSD.SelectedIndex = sd;
            CbxZL.SelectedIndex = zl;

        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire during InitializeComponent before the named fields are
            // assigned, hence the null checks; "F0" shows whole numbers, so 42.6 displays as "43".
            if (numberTbx != null && slider != null)
            {
                numberTbx.Text = slider.Value.ToString("F0");
            }
        }

        private void CmbSaveSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the entry with Id 1 opens the folder picker. Cancelling or failing a check
            // resets the selection to index 0.
            if (CmbSaveSelect.SelectedItem is GlobalComboBox gcb)
            {
                if(gcb.Id == 1)
                {
                    string SelectPath = FileHelpBase.OpenFolder("选择音频转换存放的文件夹");

                    // An empty result means the picker was cancelled.
                    if(string.IsNullOrWhiteSpace(SelectPath))
                    {
                        CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }

                    if(!FileHelpBase.IsValidPath(SelectPath))
                    {
                        StaticForm.WarningMessageWindow window = new StaticForm.WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                        window.ShowDialog();
                        CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }    
                    
                    if(!FileHelpBase.CheckFolderAccess(SelectPath))
                    {
                        StaticForm.WarningMessageWindow window = new StaticForm.WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                        window.ShowDialog();
                        CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }

                    if(!FileHelpBase.CheckDriveExists(SelectPath))
                    {
                        StaticForm.WarningMessageWindow window = new StaticForm.WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                        window.ShowDialog();
                        CmbSaveSelect.SelectedIndex = 0;
                        return;
                    }

                    // The chosen folder replaces slot 0 with Id -1, so selecting it later does not
                    // reopen the picker.
                    _saveFilePathArray.Remove(_saveFilePathArray[0]);
                    GlobalComboBox folderItem = new GlobalComboBox() {
                        Id = -1, 
                        Note = SelectPath, 
                        Contents = SelectPath
                    };
                    _saveFilePathArray.Insert(0, folderItem);
                    
                    CmbSaveSelect.ItemsSource = null;
                    CmbSaveSelect.ItemsSource = AssemblyInfoHelpBase.SaveFilePathArray;
                    CmbSaveSelect.SelectedIndex = 0;
                }
            }
        }

        private void numberTbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (slider != null && numberTbx != null)
            {
                // Comparing text first stops a loop with slider_ValueChanged: after the slider
                // sets "43", the text already matches and the slider is left alone.
                // An empty or partial entry (e.g. "" while retyping) leaves the slider alone.
                if (slider.Value.ToString() != numberTbx.Text && double.TryParse(numberTbx.Text, out double value))
                {
                    slider.Value = value;
                }
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, so the exception is
                // swallowed.
                this.DragMove();
            }
            catch { }
        }

        public void SetCbxFormat(OutputFormatHelpBase formatHelpBase)
        {
            // Selecting the format raises CbxDCGS_SelectionChanged, which rebuilds the dependent
            // lists before the selections below are applied.
            CbxDCGS.SelectedItem = formatHelpBase.CbxDCGSItem;

            var cbxCYLItems = CbxCYL.ItemsSource as List<GlobalComboBox>;
            // CbxCYL entries are matched by Id, Contents and Note rather than by reference, so an
            // equal but separate instance is still found; with no match the selection becomes
            // null.
            CbxCYL.SelectedItem = cbxCYLItems
                .Where(w => w.Id == formatHelpBase.CbxCYLItem.Id && w.Contents ==
                            formatHelpBase.CbxCYLItem.Contents && w.Note == formatHelpBase.CbxCYLItem.Note).FirstOrDefault();

            CbxZL.SelectedItem = formatHelpBase.CbxZLItem;
            CbxSD.SelectedItem = formatHelpBase.CbxSDItem;
            slider.Value = formatHelpBase.Volume;
            // If the stored folder differs from slot 0, it replaces slot 0, the list is rebound
            // and it is selected; otherwise slot 0 is selected.
            if (_saveFilePathArray[0].Note != formatHelpBase.CmbSaveSelectItem.Note)
            {
                _saveFilePathArray.Remove(_saveFilePathArray[0]);
                _saveFilePathArray.Insert(0, formatHelpBase.CmbSaveSelectItem);

                CmbSaveSelect.ItemsSource = null;
                CmbSaveSelect.ItemsSource = _saveFilePathArray;
                // Rebinding clears the selection; without this SetSourceFormatHelpBase would
                // store a null folder.
                CmbSaveSelect.SelectedItem = formatHelpBase.CmbSaveSelectItem;
            }
            else
            {
                // Slot 0 holds the same folder, though possibly as another instance (e.g. after
                // NoFileSaveWindow replaced it), so it is selected by index.
                CmbSaveSelect.SelectedIndex = 0;
            }
            _sourceFormatHelpBase = formatHelpBase;
        }

        private void BtnSaveSet_Click(object sender, RoutedEventArgs e)
        {
            SetSourceFormatHelpBase();
            OnSaveSetChange?.Invoke(_sourceFormatHelpBase);
            // Setting DialogResult closes the window; this is only valid when it was opened with
            // ShowDialog.
            this.DialogResult = true;
        }

        private void BtnConversion_Click(object sender, RoutedEventArgs e)
        {
            SetSourceFormatHelpBase();
            OnConversionChange?.Invoke(_sourceFormatHelpBase);
            this.DialogResult = true;
        }

        private void SetSourceFormatHelpBase()
        {
            // Writes the controls back into the caller's object, so the caller sees the changes
            // even without handling the events.
            _sourceFormatHelpBase.CbxDCGSItem = CbxDCGS.SelectedItem as GlobalComboBox;
            _sourceFormatHelpBase.CbxCYLItem = CbxCYL.SelectedItem as GlobalComboBox;
            _sourceFormatHelpBase.CbxZLItem = CbxZL.SelectedItem as GlobalComboBox;
            _sourceFormatHelpBase.CbxSDItem = CbxSD.SelectedItem as GlobalComboBox;
            _sourceFormatHelpBase.Volume = slider.Value;
            _sourceFormatHelpBase.CmbSaveSelectItem = CmbSaveSelect.SelectedItem as GlobalComboBox;
        }
    }
}
