/*
 * Terms-of-service dialog with only window handling: it is centred once loaded, the title border
 * drags it, and both buttons just close it.
 */
using resourcelibrary;

using System.Windows;
using System.Windows.Input;
namespace Cyleto.StaticForm
{
    /// <summary>
    /// TermsOfServiceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TermsOfServiceWindow : Window
    {
        public TermsOfServiceWindow()
        {
            InitializeComponent();
            this.Loaded += TermsOfServiceWindow_Loaded;
        }

        private void TermsOfServiceWindow_Loaded(object sender, RoutedEventArgs e)
        {
                Win32_WindowHandle.CenterWindowToTarget(this);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 处理鼠标按下事件
            try
            {
                // DragMove throws unless the left button is pressed, and MouseDown also fires for
                // other buttons, so the exception is swallowed.
                this.DragMove();
            }
            catch { }
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
