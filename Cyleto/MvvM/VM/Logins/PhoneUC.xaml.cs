/*
 * Handles the phone-number login panel: a click on the code button checks the number, makes a
 * random four-digit code, posts it with the number to the SMS endpoint, and starts a 60-second
 * countdown on the button. The login button accepts the click only when the number and code match
 * the stored pair. It then logs in to the users endpoint, first under a stored VIP account's
 * openid if one exists. In that case it moves that account to the phone number and logs in again.
 * On success it saves the user config encrypted and raises LoginSuccessChange; a server-rejected
 * login raises FailureChange instead.
 */
using Cyleto.MvvM.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cyleto.MvvM.VM.Logins
{
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Globalization;
    using System.Windows.Markup;

    /// <summary>
    /// PhoneUC.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneUC : UserControl
    {
        /// <summary>
        /// Set together in CbxVerificationCode_Click; until then the code is 0 and the phone is
        /// null, so Button_Click rejects every attempt because a trimmed string never equals null.
        /// </summary>
        private int VerificationCode;
        private string VerificationPhone;
        /// <summary>
        /// Holds the input language saved in EnglishTextBox_GotFocus so EnglishTextBox_LostFocus
        /// can put it back.
        /// </summary>
        private CultureInfo _previousInputLanguage;
        private InputLanguageManager _inputLanguageManager;
        public delegate void LoginSuccessEventHandler();
        public event LoginSuccessEventHandler LoginSuccessChange;
        public delegate void FailureEventHandler();
        public event FailureEventHandler FailureChange;
        public PhoneUC()
        {
            InitializeComponent();
            _inputLanguageManager = InputLanguageManager.Current;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Both the phone and the code must match what was sent; editing the number after
            // requesting a code makes the phone comparison fail even with the right code.
            if (txtPhoneNum.Text.Trim() != VerificationPhone || !object.Equals(VerificationCode.ToString(), txtCode.Text))
            {
                MessageBox.Show("验证码错误， 请检查!", "登录提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The device code from GetMNum is sent with the login and also stored in the saved
            // user config.
            string code = DeviceInfoHelperBase.GetMNum();
            // The phone number is used as both openid and username, and logintype "3" marks a
            // phone login.
            var parameters = new Dictionary<string, string> { { "openid", txtPhoneNum.Text.Trim() }, { "code", code }, { "username", txtPhoneNum.Text.Trim() }, { "logintype", "3" }, { "key", "YOUR_LOGIN_KEY" }, { "by", "15" }, { "ptype", AssemblyInfoHelpBase.Ptype } };
            // If the device already has a user whose GetIsVIP result has isreg 1, that openid is
            // recorded in OpenVipGuid; any exception here is ignored and the login goes ahead with
            // the phone number.
            try
            {
                UserConfingModel user = AssemblyInfoHelpBase.GetDeviceuser();
                if (user != null)
                {
                    LoginStateModel isreg = AssemblyInfoHelpBase.GetIsVIP(user.openid);
                    if (isreg != null && isreg.isreg == 1)
                    {
                        SettingsDefaultHelpBase.OpenVipGuid = user.openid;
                    }
                }
            }
            catch
            { }
            // With a VIP openid recorded, the first login request is made under that openid
            // instead of the phone number.
            if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
            {
                parameters["openid"] = SettingsDefaultHelpBase.OpenVipGuid;
            }
            var formContent = HttpHelper.ToFormUrlEncodedString(parameters);
            string returnResult = HttpHelper.PostFormUrlEncoded("http://www.musicservice.example/newproject/users.ashx", formContent);
            LoginStateModel loginState = JsonConvert.DeserializeObject<LoginStateModel>(returnResult);
            if (loginState != null && loginState.result == 200)
            {
                // Migration path: the old VIP openid is posted as oldUserid with the phone number
                // as newUserid, the stored guid is deleted and cleared, and the login is repeated
                // under the phone number; that second response replaces loginState.
                if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
                {
                    string formContents = HttpHelper.ToFormUrlEncodedString(new Dictionary<string, string> { { "key", "YOUR_MIGRATE_KEY" }, { "newUserid", txtPhoneNum.Text.Trim() }, { "oldUserid", SettingsDefaultHelpBase.OpenVipGuid }, { "ptype", AssemblyInfoHelpBase.Ptype }, { "username", txtPhoneNum.Text.Trim() } });
                    HttpHelper.PostFormUrlEncoded("http://www.musicservice.example/newproject/loginuid.ashx", formContents);
                    OpenVipGuidHelperBase.DELETEOpenVipGuid();
                    SettingsDefaultHelpBase.OpenVipGuid = string.Empty;
                    parameters["openid"] = txtPhoneNum.Text.Trim();
                    formContent = HttpHelper.ToFormUrlEncodedString(parameters);
                    returnResult = HttpHelper.PostFormUrlEncoded("http://www.musicservice.example/newproject/users.ashx", formContent);
                    loginState = JsonConvert.DeserializeObject<LoginStateModel>(returnResult);
                    if (loginState == null || loginState.result != 200)
                    {
                        FailureChange?.Invoke();
                        return;
                    }
                }
                // isreg and expiretime come from the last login response, which is the repeated
                // one after a migration.
                UserConfingModel uconfig = new UserConfingModel
                {
                    username = "手机用户",
                    logintype = "3",
                    openid = txtPhoneNum.Text.Trim(),
                    code = code,
                    isreg = loginState.isreg,
                    expiretime = loginState.expiretime,
                };
                // The config is written to storage encrypted and set in memory before
                // LoginSuccessChange fires, so handlers already see the new user.
                UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(uconfig)));
                AssemblyInfoHelpBase.UserConfig = uconfig;
                LoginSuccessChange?.Invoke();
            }
            else
            {
                FailureChange?.Invoke();
            }
        }

        private void CbxVerificationCode_Click(object sender, RoutedEventArgs e)
        {
            //获取验证码
            if (string.IsNullOrEmpty(txtPhoneNum.Text))
            {
                return;
            }
            // Accepts text that starts with 1 followed by a digit from 3 to 9, then digits ending
            // with eight more; for example "13812345678" matches as "138" plus eight digits. Other
            // text returns silently with no message.
            Regex regex = new Regex(@"^(((13[0-9]{1})|(14[0-9]{1})|(15[0-9]{1})|(16[0-9]{1})|(17[0-9]{1})|(18[0-9]{1})|(19[0-9]{1}))+\d{8})$");
            if (!regex.IsMatch(txtPhoneNum.Text))
            {
                return;
            }
            // The button stays disabled until the countdown's continuation turns it back on.
            CbxVerificationCode.IsEnabled = false;
            byte[] randomBytes = new byte[4];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }
            // The remainder is 0 to 8999, so the code is 1000 to 9999; for example 12345 gives
            // 12345 % 9000 = 3345 and a code of 4345.
            VerificationCode = 1000 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 9000);
            VerificationPhone = txtPhoneNum.Text.Trim();
            var parameters = new Dictionary<string, string> { { "code", VerificationCode.ToString() }, { "phone", txtPhoneNum.Text.Trim() }, { "pdfkey", "YOUR_SMS_KEY" } };
            var formContent = HttpHelper.ToFormUrlEncodedString(parameters);
            HttpHelper.PostFormUrlEncoded("http://www.musicservice.example/newproject/phonesms.ashx", formContent);

            // Runs on a worker thread so the one-second sleeps do not block the UI.
            Task.Factory.StartNew(() =>
            {
                for (int i = 60; i > 0; i--)
                {
                    // Invoke waits for the UI update, so the label reads i before the loop
                    // decrements it: "验证码 (60)" down to "验证码 (01)".
                    CbxVerificationCode.Dispatcher.Invoke(new Action(() =>
                   {
                       CbxVerificationCode.Content = string.Format("{0} ({1:D2})", "验证码", i);
                   }));
                    System.Threading.Thread.Sleep(995);
                }
            }).ContinueWith(t =>
            {
                // The continuation is scheduled on the synchronization context captured in the
                // click handler, which is the UI context, and it resets the text and enables the
                // button.
                CbxVerificationCode.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CbxVerificationCode.Content = "获取验证码";
                        CbxVerificationCode.IsEnabled = true;
                    }));
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //限制文本框只能输入数字
            Regex re = new Regex("[^0-9]+");
            // Setting Handled drops any typed text that contains a non-digit; "5" gets through,
            // "a" or "5a" does not.
            e.Handled = re.IsMatch(e.Text);
        }

        private void EnglishTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //改变输入法为英文
            try
            {
                // The current language is saved before switching to en-US; a failure to switch is
                // ignored.
                _previousInputLanguage = _inputLanguageManager.CurrentInputLanguage;
                CultureInfo cul = new CultureInfo("en-US");
                _inputLanguageManager.CurrentInputLanguage = cul;
            }
            catch
            {
            }
        }

        private void EnglishTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            //恢复获得焦点前的输入法（如中文）
            try
            {
                CultureInfo cul = _previousInputLanguage;
                // Restores whatever GotFocus saved; errors are ignored.
                _inputLanguageManager.CurrentInputLanguage = cul;
            }
            catch
            {
            }
        }
    }
}
