/*
 * Runs the login dialog: it binds a new LoginViewVM as data context and closes once that view
 * model raises LoginSuccessChange. On success it sets the global login flag and records user data.
 * If the user config is not registered, it asks whether the id in GlobaOpenVipGuid is registered;
 * if so, it marks the user registered and posts both ids.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyleto.Globals;
using Cyleto.MvvM.Models;
using ThoughtWorks.QRCode.Codec;
using WinFormC = System.Windows.Forms;

namespace Cyleto.MvvM.VM.Logins
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginViewVM VM { get; set; }
        public LoginWindow()
        {
            InitializeComponent();
            this.VM = new LoginViewVM();
            // Bindings declared in the XAML resolve once DataContext is set here, after
            // InitializeComponent has built the elements.
            this.DataContext = VM;
            this.Loaded += LoginWindow_Loaded;
            VM.LoginSuccessChange += VM_LoginSuccessChange;
        }

        /// <summary>
        /// 登陆成功
        /// </summary>
        private void VM_LoginSuccessChange()
        {
            // Set before the try block, so the flag stays true even if the user-data or VIP steps
            // below throw.
            SettingsDefaultHelpBase.IsLogin = true;
            try
            {
                //注册用户数据埋点
                LoginMethodConfigHelperBase.SetUserData(AssemblyInfoHelpBase.UserConfig.logintype);

                //如果未开通,旧OPENID开通了VIP自动改成已开通
                if (AssemblyInfoHelpBase.UserConfig.isreg != 1)
                {
                    var _loginRst = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.GlobaOpenVipGuid);
                    // A null result or any isreg other than 1 leaves the config untouched and
                    // sends nothing.
                    if (_loginRst != null && _loginRst.isreg == 1)
                    {
                        // The local config is marked registered before the post, so it stays 1
                        // even if the post throws.
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                        OAuth_UserInfo _user = new OAuth_UserInfo() { openid = AssemblyInfoHelpBase.UserConfig.openid, nickname = AssemblyInfoHelpBase.UserConfig.username };

                        var _postDAta = HttpHelper.ToFormUrlEncodedString(new System.Collections.Generic.Dictionary<string, string>
                                      {
                                          {"key","YOUR_API_KEY" },
                                          { "newUserid",_user.openid},
                                          { "oldUserid",AssemblyInfoHelpBase.GlobaOpenVipGuid},
                                          { "ptype",AssemblyInfoHelpBase.Ptype},
                                          { "username",_user.nickname},
                                      });
                        // The return value of the post is not read.
                        HttpHelper.PostFormUrlEncoded("http://www.audio-service.example/newproject/loginuid.ashx", _postDAta, null);
                    }
                }
            }
            catch { }

            // Runs after the catch, so the window closes whether or not the steps above succeeded.
            this.Close();
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this, 0);
            // Null, empty or whitespace-only OpenVipGuid collapses the message.
            tbkOpenVIPMessage.Visibility = string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid) ? Visibility.Collapsed : Visibility.Visible;
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer down when it runs; any exception
                // here is ignored.
                DragMove();
            }
            catch { }
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
