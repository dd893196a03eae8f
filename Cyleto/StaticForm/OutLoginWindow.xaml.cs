/*
 * Small confirmation dialog that centers itself when loaded and can be dragged by its border;
 * closing only dismisses it, while the new-login button raises OnNewLogChange and then closes,
 * leaving the action to the subscriber.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// OutLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OutLoginWindow : Window
    {
        public event Action OnNewLogChange;
        public OutLoginWindow()
        {
            InitializeComponent();
            Loaded += OutLoginWindow_Loaded;

        }

        private void OutLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this, 0);
        }

        /// <summary>
        /// DragMove throws when the left button is not pressed, so the exception is swallowed.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                DragMove();
            }
            catch { }

        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The event is raised before Close, so subscribers run while this window is still open.
        /// </summary>
        private void BtnNewLog_Click(object sender, RoutedEventArgs e)
        {
            OnNewLogChange?.Invoke();

            this.Close();
        }
    }
}
