/*
 * Membership-expiry dialog. The caller's time string is kept in _vipTime and copied into
 * runVipTime when the window loads. The close button sets DialogResult to false and the membership
 * button sets it to true, so the caller's ShowDialog tells which one was chosen.
 */
using resourcelibrary;

using System.Windows;
using System.Windows.Input;
namespace Cyleto.StaticForm
{
    /// <summary>
    /// VIPExpiredWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VIPExpiredWindow : Window
    {
        private string _vipTime;
        public VIPExpiredWindow(string vipTime)
        {
            InitializeComponent();
            this._vipTime = vipTime;
            this.Loaded += VIPExpiredWindow_Loaded;
        }

        private void VIPExpiredWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.runVipTime.Text = _vipTime;
                Win32_WindowHandle.CenterWindowToTarget(this);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Either result also closes the window when it was shown modally.
            this.DialogResult = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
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
    }
}
