/*
 * Displays the service agreement in a borderless, draggable window centered on load. Both the ×
 * button and the read-confirmation button use BtnShutdown_Click, which only closes the window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;//创建位图图像
using System.Windows.Media.Effects;
using System.Windows.Interop;//HwndSource，Source属性
using WPF = global::System.Windows.Controls;//<=preview =2数据网格


namespace uninstStay.StaticForm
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

        /// <summary>
        /// DragMove throws when the left button is not down, for example on a right-click, so the
        /// exception is ignored.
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
    }
}
