/*
 * Shows a WeChat QR login inside Gecko browsers hosted through a WindowsFormsHost. browser_wxcode
 * loads the WeChat QR-connect page. On its first completed load it pulls the first image's src
 * into the src field and sends browser_wxcode2 to that image, and browser_wxcode2 sizes the image
 * to 200×188 and replaces the loading grid. After the user scans, browser_wxcode is sent to the
 * redirect address, which triggers HandleWeChatCallback. That method trades the code for a token
 * and user info, then logs in to the backend with the same VIP-migration steps as the phone login.
 * The src and IsScanCode fields decide whether Loaded builds a new QR page.
 */
using Gecko;
using Gecko.Events;
using Cyleto.MvvM.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Markup;
using System.Windows.Media;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;

namespace Cyleto.MvvM.VM.Logins
{
    public partial class WeChatScanCodeUC : UserControl
    {

        /// <summary>
        /// The folder holding the executable; the xulrunner runtime is loaded from its subfolder.
        /// </summary>
        readonly String app_dir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        private const string AppID = "YOUR_WECHAT_APP_ID";
        private const string AppSecret = "YOUR_WECHAT_APP_SECRET";
        private const string RedirectUri = "http://www.musicservice.example/weixin/index.html";
        /// <summary>
        /// A fresh value is made for each QR page and sent as the OAuth state parameter.
        /// </summary>
        private string state;
        private WindowsFormsHost windowsFormsHost;
        /// <summary>
        /// This browser is never added to the panel; only browser_wxcode2 is placed in the host, so
        /// the login page itself is not what the user sees.
        /// </summary>
        private GeckoWebBrowser browser_wxcode;
        /// <summary>
        /// Set once a redirect reaches the callback; nothing shown here sets it back to false, so
        /// after the first callback every Loaded builds a new QR page.
        /// </summary>
        private bool IsScanCode = false;
        private bool IsDocumentCompletedHooked = false;
        /// <summary>
        /// Empty until the QR image address is found; while empty, browser_wxcode's completed loads
        /// are read as the QR page, and after that they are checked for the redirect.
        /// </summary>
        string src = "";
        private GeckoWebBrowser browser_wxcode2;

        public delegate void ScanCodeSuccessEventHandler();
        public event ScanCodeSuccessEventHandler ScanCodeSuccessChange;
        public delegate void FailureEventHandler();
        public event FailureEventHandler FailureChange;

        public WeChatScanCodeUC()
        {
            InitializeComponent();
            try
            {
                windowsFormsHost = new WindowsFormsHost();
                windowsFormsHost.Width = 200d;
                windowsFormsHost.Height = 188d;
                windowsFormsHost.Background = Brushes.Transparent;

                // Gecko must be initialized before any GeckoWebBrowser is created.
                Xpcom.Initialize(System.IO.Path.Combine(app_dir, "xulrunner"));
                browser_wxcode = new GeckoWebBrowser();
                browser_wxcode.Dock = System.Windows.Forms.DockStyle.Fill;
                browser_wxcode.Name = "browser_wxcode";

                browser_wxcode2 = new GeckoWebBrowser();
                browser_wxcode2.Dock = System.Windows.Forms.DockStyle.Fill;
                browser_wxcode2.DocumentCompleted += (s, e) =>
                {
                    if (browser_wxcode2.Document != null)
                    {
                        foreach (GeckoHtmlElement item in browser_wxcode2.Document.GetElementsByTagName("img"))
                        {
                            // Each image is forced to the host's 200×188 size, then the host is
                            // shown and the loading grid and Tbk are hidden.
                            item.Style.SetPropertyValue("width", "200px");
                            item.Style.SetPropertyValue("height", "188px");
                        }
                        windowsFormsHost.Visibility = Visibility.Visible;
                        gridLoading.Visibility = Visibility.Hidden;
                        Tbk.Visibility = Visibility.Hidden;
                        return;
                    }
                    //处理微信回调
                    if (e.Uri.ToString().StartsWith(RedirectUri))
                    {
                        IsScanCode = true;
                        HandleWeChatCallback(e.Uri.ToString());
                    }
                };
                // The panel sits between the host and browser_wxcode2: the panel becomes the
                // host's child and the browser fills the panel.
                System.Windows.Forms.Panel p = new System.Windows.Forms.Panel();
                GridQR.Children.Add(windowsFormsHost);
                string localAppDataDir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string certSubPath = "Geckofx\\DefaultProfile\\cert8.db";
                string certPath = System.IO.Path.Combine(localAppDataDir, certSubPath);
                // Copies the bundled Tool\cert8.db into Gecko's default profile folder,
                // overwriting an existing file; if the file is missing or the copy fails, nothing
                // is copied and no error is raised.
                try
                {
                    string bundledCertFile = AssemblyInfoHelpBase.BaseDirectory;
                    bundledCertFile = System.IO.Path.Combine(bundledCertFile, "Tool\\cert8.db");
                    if (File.Exists(bundledCertFile))
                    {
                        if (File.Exists(certPath))
                        {
                            File.Copy(bundledCertFile, certPath, true);
                        }
                        else
                        {
                            File.Copy(bundledCertFile, certPath);
                        }
                    }
                }
                catch
                {
                }
                windowsFormsHost.Child = p;
                p.Controls.Add(browser_wxcode2);
            }
            catch (Exception ex)
            {
                // Any setup failure is logged, and the control is still built and still hooks
                // Loaded.
                LogHelpBase.LogException(ex, "error_log");
            }
            // The loading grid stays visible until browser_wxcode2 finishes loading the QR image.
            gridLoading.Visibility = Visibility.Visible;
            this.Loaded += this.WeChatScanCodeUC_Loaded;
        }

        private void WeChatScanCodeUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new QR page is needed when none has been found yet or a scan has already been
                // handled; clearing src returns browser_wxcode's handler to its image-finding
                // stage.
                if (IsScanCode || string.IsNullOrEmpty(src))
                {
                    src = "";
                    CreateQR();
                }
                // 控件每次显示都会触发 Loaded，回调只挂一次
                if (IsDocumentCompletedHooked) return;
                IsDocumentCompletedHooked = true;
                browser_wxcode.DocumentCompleted += (s, eg) =>
                {
                    try
                    {
                        // First stage: the first img tag's HTML is parsed for its src. The value
                        // is relative and gets the open.weixin.qq.com host in front; for example
                        // "/qr.png" becomes that host plus "/qr.png".
                        if (string.IsNullOrWhiteSpace(src))
                        {
                            if (browser_wxcode.Document != null && browser_wxcode.Document.Images.Length > 0)
                            {
                                string imageHtml = browser_wxcode.Document.Images[0].OuterHtml;
                                if (!string.IsNullOrEmpty(imageHtml))
                                {
                                    string[] imageUrls = GetHtmlImageUrlList(imageHtml);
                                    if (imageUrls != null && imageUrls.Length > 0)
                                    {
                                        src = "http://open.weixin.qq.com" + imageUrls[0];
                                        browser_wxcode2.Navigate(src);
                                    }
                                }
                            }
                        }
                        else if (eg.Uri.ToString().StartsWith(RedirectUri))
                        {
                            IsScanCode = true;
                            HandleWeChatCallback(eg.Uri.ToString());
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in this handler, including one thrown by the callback's
                        // network calls, ends in this warning box shown through the application
                        // dispatcher.
                        Application.Current.Dispatcher.Invoke(new Action(delegate { MessageBox.Show("网络异常", "提示", MessageBoxButton.OK, MessageBoxImage.Warning); }));
                    }
                };
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
        }

        private void CreateQR()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            state = System.Guid.NewGuid().ToString("N");
            // 拼接微信扫码登录的URL
            // 参考文档: https://developers.weixin.qq.com/doc/oplatform/Website_App/WeChat_Login/Wechat_Login.html
            string weChatLoginUrl = $"http://open.weixin.qq.com/connect/qrconnect?" +
                              $"appid={AppID}&" +
                              $"redirect_uri={Uri.EscapeDataString(RedirectUri)}&" +
                              $"response_type=code&" +
                              $"scope=snsapi_login&" +
                              $"state={state}#wechat_redirect";
            try
            {
                // Exceptions are rethrown to the caller; from Loaded they end up in its logging
                // catch.
                browser_wxcode.Navigate(weChatLoginUrl);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void HandleWeChatCallback(string url)
        {
            // 从URL中提取code参数
            Uri uri = new Uri(url);
            // A redirect without a code raises FailureChange at the end of this method.
            string code = HttpUtility.ParseQueryString(uri.Query)["code"];
            if (!string.IsNullOrEmpty(code))
            {
                //通过code获取微信用户的token
                string tokenResult = HttpHelper.Get($"https://api.weixin.qq.com/sns/oauth2/access_token?appid={AppID}&secret={AppSecret}&code={code}&grant_type=authorization_code");
                // An empty token response, or a token with no openid, returns without raising
                // either event.
                if (!string.IsNullOrEmpty(tokenResult))
                {
                    OAuth_Token oAuth_Token = JsonConvert.DeserializeObject<OAuth_Token>(tokenResult);
                    if (string.IsNullOrWhiteSpace(oAuth_Token.openid))
                    {
                        return;
                    }
                    //获取用户信息
                    string userInfoResult = HttpHelper.Get($"https://api.weixin.qq.com/sns/userinfo?access_token={oAuth_Token.access_token}&openid={oAuth_Token.openid}");
                    if (!string.IsNullOrEmpty(userInfoResult))
                    {
                        OAuth_UserInfo userInfo = JsonConvert.DeserializeObject<OAuth_UserInfo>(userInfoResult);
                        // The device code comes from AssemblyInfoHelpBase.DeviceCode, not GetMNum
                        // as in the phone login, and goes into both the request and the saved
                        // config.
                        string devicecode = AssemblyInfoHelpBase.DeviceCode;
                        // logintype "2" marks a WeChat login, with the WeChat nickname as
                        // username.
                        var parameters = new Dictionary<string, string> { { "openid", userInfo.openid }, { "code", devicecode }, { "username", userInfo.nickname }, { "logintype", "2" }, { "key", "YOUR_LOGIN_KEY" }, { "by", "15" }, { "ptype", AssemblyInfoHelpBase.Ptype } };
                        try
                        {
                            // Same VIP lookup as the phone login: a VIP device user's openid is
                            // recorded, lookup errors are ignored, and that openid replaces the
                            // WeChat one for the first login.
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
                        catch { }
                        if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
                        {
                            parameters["openid"] = SettingsDefaultHelpBase.OpenVipGuid;
                        }
                        var formContent = HttpHelper.ToFormUrlEncodedString(parameters);
                        string userResult = HttpHelper.PostFormUrlEncoded("http://www.musicservice.example/newproject/users.ashx", formContent);
                        LoginStateModel loginState = JsonConvert.DeserializeObject<LoginStateModel>(userResult);
                        // A failed or unreadable backend response raises FailureChange; an empty
                        // userInfoResult above raises nothing.
                        if (loginState != null && loginState.result == 200)
                        {
                            UserConfingModel uconfig = new UserConfingModel
                            {
                                username = userInfo.nickname,
                                logintype = "2",
                                openid = userInfo.openid,
                                code = devicecode,
                                isreg = loginState.isreg,
                                expiretime = loginState.expiretime,
                            };
                            // Moves the old VIP account to the WeChat openid, clears the stored
                            // guid, and logs in again under the WeChat openid; a failure there
                            // raises FailureChange and saves nothing.
                            if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
                            {
                                string formContents = HttpHelper.ToFormUrlEncodedString(new Dictionary<string, string> { { "key", "YOUR_MIGRATE_KEY" }, { "newUserid", userInfo.openid }, { "oldUserid", SettingsDefaultHelpBase.OpenVipGuid }, { "ptype", AssemblyInfoHelpBase.Ptype }, { "username", userInfo.nickname } });
                                HttpHelper.PostFormUrlEncoded("http://www.musicservice.example/newproject/loginuid.ashx", formContents);
                                OpenVipGuidHelperBase.DELETEOpenVipGuid();
                                SettingsDefaultHelpBase.OpenVipGuid = string.Empty;
                                parameters["openid"] = userInfo.openid;
                                formContent = HttpHelper.ToFormUrlEncodedString(parameters);
                                userResult = HttpHelper.PostFormUrlEncoded("http://www.musicservice.example/newproject/users.ashx", formContent);
                                loginState = JsonConvert.DeserializeObject<LoginStateModel>(userResult);
                                if (loginState == null || loginState.result != 200)
                                {
                                    FailureChange?.Invoke();
                                    return;
                                }
                                // Rebuilt so isreg and expiretime come from the repeated login,
                                // not the first one.
                                uconfig = new UserConfingModel
                                {
                                    username = userInfo.nickname,
                                    logintype = "2",
                                    openid = userInfo.openid,
                                    code = devicecode,
                                    isreg = loginState.isreg,
                                    expiretime = loginState.expiretime,
                                };
                            }
                            // Saved encrypted and set in memory before ScanCodeSuccessChange
                            // fires.
                            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(uconfig)));
                            AssemblyInfoHelpBase.UserConfig = uconfig;
                            ScanCodeSuccessChange?.Invoke();
                        }
                        else
                        {
                            FailureChange?.Invoke();
                        }
                    }
                }
            }
            else
            {
                FailureChange?.Invoke();
            }
        }

        //获取url中的图片地址。
        public static string[] GetHtmlImageUrlList(string htmlText)
        {
            try
            {
                // 定义正则表达式用来匹配 img 标签
                Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);
                // 搜索匹配的字符串
                MatchCollection matches = regImg.Matches(htmlText);
                // The pattern finds img tags and captures the src value with or without quotes, up
                // to the first whitespace, quote or angle bracket; for example `<img
                // class="qrcode" src="/a/b.png">` yields "/a/b.png".
                int i = 0;
                // One slot per match, so HTML with no img tag gives an empty array.
                string[] sUrlList = new string[matches.Count];

                // 取得匹配项列表
                foreach (Match match in matches)
                    sUrlList[i++] = match.Groups["imgUrl"].Value;
                return sUrlList;
            }
            catch { }
            // Reached only when the regex or matching throws, for example on null input; callers
            // check for both null and empty.
            return null;
        }
    }
}
