/*
 * Notice for free users offering to open the output folder, open the membership window, or
 * dismiss. The constructor falls back to OutDefaultPath when no folder is given, so the
 * open-folder button always has a path. Callers learn the choice through OnOpenVIPChanged and
 * OnCloseVIPChanged, and IsErrorFile keeps the window open after the folder is opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// NormalUserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NormalUserWindow : Window
    {
        /// <summary> 输出目录(如果是空则打开默认目录) </summary>
        private string _OutputPath;

        /// <summary>
        /// 是否错误文件
        /// </summary>
        public bool IsErrorFile { get; set; }

        /// <summary>
        /// 点击打开会员窗口
        /// </summary>
        public event Action OnOpenVIPChanged;
        /// <summary>
        /// 点击取消 弹窗
        /// </summary>
        public event Action OnCloseVIPChanged;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="OutputPath">输出目录(如果是空则打开默认目录)</param>
        public NormalUserWindow(string OutputPath = null, bool isErrorFile = false)
        {
            InitializeComponent();
            this.Loaded += NormalUserWindow_Loaded;
            // Null, empty and whitespace-only input all fall back, so "  " opens OutDefaultPath.
            if (string.IsNullOrWhiteSpace(OutputPath))
            {
                _OutputPath = AssemblyInfoHelpBase.OutDefaultPath;
            }
            else
            {
                _OutputPath = OutputPath;
            }
            this.IsErrorFile = isErrorFile;
        }

        private void NormalUserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this);
        }

        /// <summary>
        /// DragMove throws when the left button is not pressed, so the exception is swallowed and
        /// other buttons do nothing here.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the folder, then raises OnCloseVIPChanged. If opening the folder throws, the event
        /// and the close are both skipped.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileHelpBase.OpenFolderProcessStart(this._OutputPath);
                OnCloseVIPChanged?.Invoke();
                if (!this.IsErrorFile)
                {
                    Close();
                }
            }
            catch { }
        }

        private void btnOff_Click(object sender, RoutedEventArgs e)
        {
            OnCloseVIPChanged?.Invoke();
            this.DialogResult = true;
        }

        /// <summary>
        /// The finally block sets the dialog result, so the window closes even if an
        /// OnOpenVIPChanged subscriber throws.
        /// </summary>
        private void btnVIPOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OnOpenVIPChanged?.Invoke();
                //打开会员窗口
                var win = new OpenVIPWindow();
                try
                {
                    win.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                win.Closed += (s, args) => MainWindow.Pub_Initialize.Activate();
                win.Show();
            }
            catch { }
            finally
            {
                this.DialogResult = true;
            }
        }

        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            PopupAI.IsOpen = true;
        }
        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            PopupAI.IsOpen = false;
        }
    }
}
