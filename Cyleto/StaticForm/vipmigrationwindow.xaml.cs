/*
 * Shows the account name, expiry and login method from AssemblyInfoHelpBase.UserConfig when the
 * window loads. If no config is loaded, the window closes itself at once. The title border drags
 * the window, the close button closes it, and the question-mark button shows a help popup only
 * while the pointer is over it.
 */
using resourcelibrary;

using System.Windows;
using System.Windows.Input;
namespace Cyleto.StaticForm
{
    /// <summary>
    /// VIPMigrationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VIPMigrationWindow : Window
    {
        public VIPMigrationWindow()
        {
            InitializeComponent();
            this.Loaded += VIPMigrationWindow_Loaded;
        }

        private void VIPMigrationWindow_Loaded(object sender, RoutedEventArgs e)
        {
                // A failure to centre is ignored, so the account details below are still filled
                // in.
                try
                {
                    Win32_WindowHandle.CenterWindowToTarget(this);
                }
                catch { }

            if (AssemblyInfoHelpBase.UserConfig != null)
            {
                this.Runusername.Text = AssemblyInfoHelpBase.UserConfig.username;
                // A null expiry shows as two dashes rather than an empty field.
                if (AssemblyInfoHelpBase.UserConfig.expiretime == null)
                {
                    this.Runexpiretime.Text = "--";
                }
                else
                {
                    this.Runexpiretime.Text = AssemblyInfoHelpBase.UserConfig.expiretime.ToString();
                }
                // Only codes "2" and "3" have names; any other value, such as "1" or null, falls
                // through to the device-ID label.
                if (AssemblyInfoHelpBase.UserConfig.logintype == "2")
                {
                    this.Runlogintype.Text = "微信";
                }
                else if (AssemblyInfoHelpBase.UserConfig.logintype == "3")
                {
                    this.Runlogintype.Text = "手机";
                }
                else
                {
                    this.Runlogintype.Text = "设备ID";
                }
            }
            else
            {
                this.Close();
            }
        }

        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            this.PopupAI.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            this.PopupAI.IsOpen = false;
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
    }
}
