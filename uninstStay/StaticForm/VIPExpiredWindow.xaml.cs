/*
 * Tells the user when their membership ended and returns their choice through DialogResult: true
 * for the renew button, false for ×. The expiry text is shown exactly as passed to the
 * constructor, and is written into runVipTime on Loaded.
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
            this.runVipTime.Text= this._vipTime;

            Win32_WindowHandle.CenterWindowToTarget(this);
        }

        /// <summary>
        /// Setting DialogResult closes the window, so callers must open it with ShowDialog for
        /// either button to work.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }
    }
}
