/*
 * Confirmation dialog for removing a file. The constructor keeps the full path and shows only its
 * file name in an underlined run. Clicking that run, or the open-file handler, hands the full path
 * to FileHelpBase.OpenFolderProcessStart, and the confirm button ends the dialog with a true
 * result.
 */
using resourcelibrary;

using System.Windows;
using System.Windows.Input;
namespace Cyleto.StaticForm
{
    /// <summary>
    /// RemovedFileWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemovedFileWindow : Window
    {
        public string FilePath { get; set; }
        public RemovedFileWindow(string filePath = null)
        {
            InitializeComponent();
            this.Loaded += RemovedFileWindow_Loaded;
            this.FilePath = filePath;
            // A null, empty or blank path shows placeholder text instead; for example,
            // C:\music\a.mp3 shows as a.mp3.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                this.RunOpenFile.Text ="选中文件";
            }
            else
            {
                this.RunOpenFile.Text = System.IO.Path.GetFileName(filePath);
            }
        }

        private void RemovedFileWindow_Loaded(object sender, RoutedEventArgs e)
        {
                Win32_WindowHandle.CenterWindowToTarget(this);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true; on a window opened with Show it throws.
            DialogResult= true;
        }

        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // FilePath is public and can change after construction, so it is checked again here,
            // and a blank path makes the click do nothing.
            if (string.IsNullOrWhiteSpace(this.FilePath))
            {
                return;
            }
            FileHelpBase.OpenFolderProcessStart(this.FilePath);
        }
        private void RunOpenFile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.FilePath))
            {
                return;
            }
            FileHelpBase.OpenFolderProcessStart(this.FilePath);
        }
    }
}
