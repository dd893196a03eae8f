/*
 * Shows an operation-finished message for one or more output files and offers to open their folder
 * with those files selected. For users whose config has isreg 1 the membership prompt text is
 * hidden; the membership button is collapsed in both branches. The folder button always closes the
 * dialog, even when opening the folder fails.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;//创建位图图像
using System.Windows.Media.Effects;
using System.Windows.Interop;//HwndSource，Source属性
using WPF = global::System.Windows.Controls;//<=preview =2数据网格
using Cyleto.StaticForm;


namespace uninstStay.StaticForm
{
    /// <summary>
    /// SuccessMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SuccessMessageWindow : Window
    {
        /// <summary>
        /// May be empty when no paths are passed; Button_Click then only closes the dialog.
        /// </summary>
        private string[] OutFilePath;
        public SuccessMessageWindow(params string[] outFilePath)
        {
            InitializeComponent();

            this.OutFilePath = outFilePath;

            if (AssemblyInfoHelpBase.UserConfig != null && AssemblyInfoHelpBase.UserConfig.isreg == 1)
            {
                #region 修改页面

                this.tbx.Visibility = Visibility.Collapsed;
                this.btnVIPOpen.Visibility = Visibility.Collapsed;
                #endregion
            }
            else
            {
                #region 修改页面

                this.tbx.Visibility = Visibility.Visible;
                this.btnVIPOpen.Visibility = Visibility.Collapsed;
                #endregion
            }

            this.Loaded += SuccessMessageWindow_Loaded;
        }

        private void SuccessMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.OutFilePath != null && this.OutFilePath.Length > 0)
                {
                    // The folder comes from the first path only, so all files are expected to
                    // share that directory.
                    FileHelpBase.OpenFolderAndSelectFiles(Path.GetDirectoryName(this.OutFilePath[0]), this.OutFilePath);
                }
            }
            catch
            {

            }
            finally
            {
                this.Close();
            }
        }

        private void btnVIPOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenVIPWindow openVIPWindow = new OpenVIPWindow(0);
                var status = openVIPWindow.ShowDialog();
            }
            catch { }
            finally
            {
                // Setting DialogResult closes the window; WPF throws if the window was not opened
                // with ShowDialog.
                this.DialogResult = true;
            }
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }
    }
}
