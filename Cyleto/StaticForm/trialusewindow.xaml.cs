/*
 * Trial-limit notice that reports the user's choice through two events. The constructor picks the
 * folder to open, falling back to AssemblyInfoHelpBase.OutDefaultPath. The open-folder button
 * opens that folder and raises OnCloseVIPChanged, while the membership button sets DialogResult to
 * true, raises OnOpenVIPChanged and closes the window. The question-mark button shows a help popup
 * only while hovered.
 */
using resourcelibrary;

using System;
using System.Windows;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// TrialUseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrialUseWindow : Window
    {
        private string _OutputPath;
        public bool IsErrorFile = false;
        public event Action OnOpenVIPChanged;
        public event Action OnCloseVIPChanged;
        public TrialUseWindow(string OutputPath = null, bool isErrorFile = false)
        {
            InitializeComponent();
            this.Loaded += TrialUseWindow_Loaded;
            // A null or whitespace argument takes the default output folder, so callers may omit
            // it.
            if (string.IsNullOrWhiteSpace(OutputPath))
            {
                this._OutputPath = AssemblyInfoHelpBase.OutDefaultPath;
            }
            else
            {
                this._OutputPath = OutputPath;
            }
            this.IsErrorFile = isErrorFile;
        }

        private void TrialUseWindow_Loaded(object sender, RoutedEventArgs e)
        {
                Win32_WindowHandle.CenterWindowToTarget(this);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 处理鼠标按下事件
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

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If opening throws, the exception is swallowed and OnCloseVIPChanged is not
                // raised; the window stays open either way.
                FileHelpBase.OpenFolderProcessStart(_OutputPath);
                OnCloseVIPChanged?.Invoke();
            }
            catch { }
        }

        private void btnVIPOpen_Click(object sender, RoutedEventArgs e)
        {
            // The result is set first, so OnOpenVIPChanged subscribers run after the modal result
            // is already true.
            this.DialogResult = true;
            this.OnOpenVIPChanged?.Invoke();
            this.Close();
        }

        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            this.PopupAI.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            this.PopupAI.IsOpen = false;
        }
    }
}
