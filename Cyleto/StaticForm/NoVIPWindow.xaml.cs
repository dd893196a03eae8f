/*
 * Prompt for non-members with three choices: shut down, continue, or open membership. Each choice
 * raises its own event and then sets DialogResult, false for the first two and true for
 * membership, which closes the modal prompt. Opening membership also shows a non-modal
 * OpenVIPWindow owned by the main window and reactivates the main window when that purchase window
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// NoVIPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoVIPWindow : Window
    {
        /// <summary>
        /// 继续按钮文字
        /// </summary>
        public string Btncontinue { get; set; }

        /// <summary>
        /// 关闭系统
        /// </summary>
        public event Action ShutdownSysEven;

        public event Action CloseChangeEven;

        /// <summary>
        /// 继续变更
        /// </summary>
        public event Action ContinueChangeEven;

        /// <summary>
        /// 打开会员变更
        /// </summary>
        public event Action VIPChangeEven;

        /// <param name="btncontinue">文本按钮显示__默认 “继续试用”</param>
        public NoVIPWindow( string btncontinue = "继续试用")
        {
            InitializeComponent();
            this.Loaded += NoVIPWindow_Loaded;
            this.Btncontinue = btncontinue;
            // The button text also sets the mode: only the exact text 再想想 replaces the message
            // with the trial-used-up wording.
            if (btncontinue == "再想想")
            {
                this.run.Text = "您的试用次数已用完 开通会员畅享全部功能特权";
            }
        }

        private void NoVIPWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this);
            // The caption is applied on load, using the text the constructor stored in
            // Btncontinue.
            btnContinue.Content = Btncontinue.ToString();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.ShutdownSysEven?.Invoke();
            this.DialogResult = false;
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)//再想想
        {
            ///继续变更
            this.ContinueChangeEven?.Invoke();
            this.DialogResult = false;
        }

        private void btnOpenVIP_Click(object sender, RoutedEventArgs e)
        {
            ///打开会员变更
            this.VIPChangeEven?.Invoke();
            var win = new OpenVIPWindow();
            // Any failure assigning the owner is ignored, so the purchase window still opens
            // without an owner.
            try
            {
                win.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            win.Closed += OpenVIP_Closed;
            win.Show();
            // The purchase window is shown non-modally, so this prompt closes while it stays open.
            this.DialogResult = true;
        }

        private void OpenVIP_Closed(object sender, EventArgs e)
        {
            MainWindow.Pub_Initialize.Activate();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            {
            }
        }
    }
}
