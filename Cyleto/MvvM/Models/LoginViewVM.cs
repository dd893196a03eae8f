/*
 * View model for the login screen, which switches CurrentView between a scan-code control and a
 * phone control. The scan-code control is created at construction and shown first; the phone
 * control is created on the first PhoneCommand. Both report success through the same path: they
 * set SettingsDefaultHelpBase.IsLogin and raise LoginSuccessChange. The stored login method
 * decides which of the two "last used" markers is visible.
 */
using Cyleto.MvvM.VM.Logins;
using System.Windows;
using System.Windows.Input;

namespace Cyleto.MvvM.Models
{
    public class LoginViewVM : ObservableObject
    {
        /// <summary>
        /// Both markers start Hidden, but the constructor always ends with each one either Visible
        /// or Collapsed.
        /// </summary>
        private Visibility _lastLoginWx = Visibility.Hidden;
        private Visibility _lastLoginPhone = Visibility.Hidden;
        public LoginViewVM()
        {
            weChatScanCodeUC = new WeChatScanCodeUC();
            weChatScanCodeUC.ScanCodeSuccessChange += () =>
            {
                //保存设置文件
                SettingsDefaultHelpBase.IsLogin = true;

                LoginSuccessChange?.Invoke();
            };

            // The scan-code view is shown by default.
            CurrentView = weChatScanCodeUC;

            WeChatLoginCommand = new RelayCommand(ExecuteWeChatLoginChange, CanExecuteWeChatLoginChange);
            PhoneCommand = new RelayCommand(ExecutePhoneChange, CanExecutePhoneChange);

            // GetUserInfigText runs before GetLoginMethod reads the stored method.
            AssemblyInfoHelpBase.GetUserInfigText();
            var loginMethod = AssemblyInfoHelpBase.GetLoginMethod();
            // A value of 2 shows the scan-code marker and 3 shows the phone marker; null or any
            // other value collapses both.
            if (loginMethod != null && loginMethod == 2)
            {
                LastLoginWx = Visibility.Visible;
            }
            else
            {
                LastLoginWx = Visibility.Collapsed;
            }
            if (loginMethod != null && loginMethod == 3)
            {
                LastLoginPhone = Visibility.Visible;
            }
            else
            {
                LastLoginPhone = Visibility.Collapsed;
            }
        }

        private bool CanExecutePhoneChange(object arg)
        {
            return true;
        }

        private void ExecutePhoneChange(object obj)
        {
            // The phone control is created once and then reused, so its success handler is
            // attached only once.
            if(phoneUC == null)
            {
                phoneUC = new PhoneUC();
                phoneUC.LoginSuccessChange += () =>
                {
                    //保存设置文件
                    SettingsDefaultHelpBase.IsLogin = true;

                    LoginSuccessChange?.Invoke();
                };
            }
            CurrentView = phoneUC;
        }

        private bool CanExecuteWeChatLoginChange(object arg)
        {
            return true;
        }

        private void ExecuteWeChatLoginChange(object obj)
        {
            // The constructor already creates this control, so the branch runs only if the
            // property was set to null from outside.
            if(weChatScanCodeUC == null)
            {
                weChatScanCodeUC = new WeChatScanCodeUC();
                weChatScanCodeUC.ScanCodeSuccessChange += () =>
                {
                    //保存设置文件
                    SettingsDefaultHelpBase.IsLogin = true;

                    LoginSuccessChange?.Invoke();
                };
            }
            CurrentView = weChatScanCodeUC;
        }
        #region 定义公共属性

        public ICommand WeChatLoginCommand { get; set; }
        public ICommand PhoneCommand { get; set; }

        public PhoneUC phoneUC { get; set; }
        public WeChatScanCodeUC weChatScanCodeUC { get; set; }
        private object _currentView;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so the bound view
        /// is always refreshed.
        /// </summary>
        public object CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }
        public Visibility LastLoginWx
        {
            get
            {
                return _lastLoginWx;
            }
            set
            {
                _lastLoginWx = value;
                OnPropertyChanged("LastLoginWx");
            }
        }
        public Visibility LastLoginPhone
        {
            get
            {
                return _lastLoginPhone;
            }
            set
            {
                _lastLoginPhone = value;
                OnPropertyChanged("LastLoginPhone");
            }
        }
        #endregion

        #region 添加事件
        public delegate void LoginSuccessEventHandler();
        public event LoginSuccessEventHandler LoginSuccessChange;
        #endregion

    }
}
