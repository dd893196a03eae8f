/*
 * Asks the user to confirm logging out. The confirm button raises OnNewLogChange so the owner can
 * carry out the logout and then closes the dialog, while cancel only closes it. The borderless
 * window is centered on load and can be dragged by its border.
 */
using System;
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
    /// OutLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OutLoginWindow : Window
    {
        /// <summary>
        /// Raised before Close, so subscribers run while the dialog is still open.
        /// </summary>
        public event Action OnNewLogChange;
        public OutLoginWindow()
        {
            InitializeComponent();
            this.Loaded += OutLoginWindow_Loaded;
        }

        private void OutLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this);
        }

        /// <summary>
        /// DragMove throws when the left button is not down, so the exception is swallowed.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnNewLog_Click(object sender, RoutedEventArgs e)
        {
            OnNewLogChange?.Invoke();

            this.Close();
        }
    }
}
