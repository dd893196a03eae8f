/*
 * Code-behind for a payment window that shows a QR code for a membership purchase, runs a
 * five-minute on-screen countdown, and polls the server until the order is paid. Loading the
 * window starts the countdown timer and calls QRPayCode; QRPayCode asks the payment library for an
 * order on a worker thread, draws the returned URL as a QR image and starts the polling timer with
 * that order number. Each poll that reports success builds or updates the global UserConfig, saves
 * it encrypted, refreshes the main window and closes this one. The countdown timer and the polling
 * timer run on thread-pool threads, so every UI change goes through a Dispatcher, and both timers
 * are stopped when the window closes.
 */
using Cyleto.MvvM.Models;
using Cyleto.MvvM.VM;
using Cyleto.MvvM.VM.Logins;
using resourcelibrary;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using ThoughtWorks.QRCode.Codec;
using static Cyleto.MvvM.VM.OpenVIPVM;
using System.Timers;
using System.Threading;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace Cyleto.StaticForm
{
    /// <summary>
    ///OpenVIPWindow3.xaml 的交互逻辑
    /// </summary>
    public partial class OpenVIPWindow3 : Window
    {
        /// <summary>
        /// Shown in RunPurchase with "N0" formatting, which groups the digits and drops decimals.
        /// </summary>
        private long Purchase = 938155;//会员价格
        resourcelibrary.resourceclass resourceclass = new resourcelibrary.resourceclass();

        //倒计时计时器
        private System.Timers.Timer timer;

        //OpenVIP 购买支付监测计时器
        public System.Timers.Timer _timer;
        public event Action ShutdownChange;//关闭事件

        /// <summary>
        /// 剩余秒数
        /// </summary>
        private long _remainingTimeInSeconds;

        /// <summary>
        /// Number of 10 ms countdown ticks inside the current second, from 0 to 99; it rolls over
        /// into _remainingTimeInSeconds.
        /// </summary>
        private int _millisecondCounter;

        /// <summary>
        /// User id picked by QRPayCode, from the current config, the device user or the global
        /// fallback; after payment it becomes both username and openid of a newly created config.
        /// </summary>
        private string OpenVipGuid;

        /// <summary>
        /// Callback slot typed to the payment library's delegate; PayCallback below matches its
        /// shape.
        /// </summary>
        private PayCallbackDelegate m_callback;

        /// <summary>
        /// Set by StartPolling and read by every poll, so each poll checks the order of the most
        /// recently generated QR code.
        /// </summary>
        public string Orderno { get; set; }

        /// <summary>
        /// Amount passed in by the caller; it is truncated to int when used, so 9.9 becomes 9.
        /// </summary>
        private double _tempActualAmount { get; set; }

        public bool IsPaymentSuccess { get; set; }

        /// <summary>
        /// Path of the last QR image saved to the temp folder; the private setter keeps it written
        /// only by QRPayCode.
        /// </summary>
        public string PayImgPath { get; private set; }

        private string ProductId = "5004";

        /// <summary>
        /// Placeholder image shown each time a new QR code is requested, until the generated one
        /// replaces it.
        /// </summary>
        private string ImagePath = "pack://application:,,,/Images/QRCodeLoading.png";

        /// <summary>
        /// 支付方式 :0微信，1支付宝，2花呗
        /// </summary>
        public int PayMentModel { get; set; }

        /// <summary>
        /// Cleared when the countdown ends or the window closes, so Elapsed events already queued
        /// on the thread pool return without touching the UI.
        /// </summary>
        private bool _isTimerRunning = true;

        /// <summary>
        /// Chooses which close controls are shown: true shows rtg1 and BtnClose2, which raises
        /// ShutdownChange; false shows only BtnClose, which closes the window.
        /// </summary>
        private bool _IsClose = false;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="IsClose"></param>
        /// <param name="tempActualAmount">优惠金额</param>
        /// <param name="productId">商品编号</param>
        public OpenVIPWindow3(bool IsClose = false, double tempActualAmount = 0, string productId = "5004")
        {
            InitializeComponent();
            _tempActualAmount = tempActualAmount;
            this._IsClose = IsClose;
            ProductId = productId;

            // rtg1 and BtnClose2 are shown only in the closable mode; otherwise the plain close
            // button is the only way out.
            if (_IsClose)
            {
                rtg1.Visibility = Visibility.Visible;
                BtnClose2.Visibility = Visibility.Visible;
            }
            else
            {
                rtg1.Visibility = Visibility.Collapsed;
                BtnClose2.Visibility = Visibility.Collapsed;
                BtnClose.Visibility = Visibility.Visible;
            }

            // Product "3001" gets the one-month titles; every other product id gets the
            // permanent-membership titles.
            if (productId == "3001")
            {
                this.TbkTile.Text = "一个月会员限时购";

                this.wszProductDescription = AssemblyInfoHelpBase.Title ?? "";

                this.TbxTitle2.Text = "解锁软件全部功能，超值特惠";

                this.tbkScanCodeMsg.Text = "一次购买，超值特惠";
                this.RunTitle.Text = $"超值优惠限时，仅需";

            }
            else
            {
                this.TbkTile.Text = "永久会员限时特惠";

                this.wszProductDescription = AssemblyInfoHelpBase.Title ?? "";


                this.TbxTitle2.Text = "解锁软件全部功能，终身可用";
                this.tbkScanCodeMsg.Text = "超值选择，一次购买，终身使用";
                this.RunTitle.Text = $"新用户限时特惠，仅需";
            }

            // 设置倒计时
            _remainingTimeInSeconds = 5 * 60;
            _millisecondCounter = 0;

            RunPurchase.Text = Purchase.ToString("N0");//会员费

            // No QR request happens in the constructor; the first one is made by
            // LedCouponWindow_Loaded.
            ProductId = productId;

            // The WeChat radio is checked before its Checked handler is attached, so this initial
            // selection does not start a second QR request alongside the one made on Loaded.
            rabWxPay.IsChecked = true;

            rabWxPay.Checked += RabWxPay_Checked;
            rabZfbPay.Checked += RabZfbPay_Checked;

        }

        /// <summary>
        /// Treats any order status above 10 other than 60 as paid, so 20 counts as paid while 5 or
        /// 60 are ignored; the window is hidden at once and the follow-up work is queued for idle
        /// time.
        /// </summary>
        private void PayCallback(int dwTicket, int iOderStatus, int iPayChanel)
        {
            if (iOderStatus > 10 && iOderStatus != 60)
            {
                try
                {
                    IsPaymentSuccess = true;
                    System.Console.WriteLine("支付成功！");

                    // Runs synchronously on the UI thread, so the guest config exists before the
                    // idle-priority block below reads it.
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        this.Hide();

                        // A guest config with logintype "4" is created only when there is no
                        // config or it has neither code nor username, and it is saved to settings
                        // and to the encrypted user file.
                        if (AssemblyInfoHelpBase.UserConfig == null || (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.code) && string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.username)))
                        {
                            OpenVipGuidHelperBase.SetOpenVipGuidData(OpenVipGuid);
                            SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                            UserConfingModel userConfig = new UserConfingModel()
                            {
                                username = OpenVipGuid,
                                logintype = "4",
                                openid = OpenVipGuid,
                                code = AssemblyInfoHelpBase.DeviceCode,
                                isreg = 1,
                                expiretime = null
                            };
                            AssemblyInfoHelpBase.UserConfig = userConfig;
                            SettingsDefaultHelpBase.IsLogin = true;
                            MainWindow.Pub_Initialize.SetLoginUIViewItem();
                            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(
                                JsonConvert.SerializeObject(userConfig)));
                        }
                    }));
                    // ApplicationIdle lets the hide and the UI refresh finish before the modal
                    // login window opens.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate
                    {
                        // A login dialog is shown when the user is still a logintype "4" guest or
                        // has no config at all.
                        if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig.logintype == "4")
                        {
                            Cyleto.MvvM.VM.Logins.LoginWindow win_Login = new Cyleto.MvvM.VM.Logins.LoginWindow();

                            try
                            {
                                // Setting the owner can throw when the main window is not usable
                                // as an owner; the dialog is then shown without one.
                                win_Login.Owner = (Window)MainWindow.Pub_Initialize;
                            }
                            catch { }
                            win_Login.ShowDialog();
                        }

                        // Refreshes membership fields from the server only when openid, username
                        // and logintype are all present.
                        if (!string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.openid) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.username) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.logintype))
                        {
                            LoginStateModel result = AssemblyInfoHelpBase.GetUserInfo(AssemblyInfoHelpBase.UserConfig?.openid, AssemblyInfoHelpBase.UserConfig?.username, AssemblyInfoHelpBase.UserConfig?.logintype);
                            if (result != null)
                            {
                                AssemblyInfoHelpBase.UserConfig.isreg = result.isreg;
                                AssemblyInfoHelpBase.UserConfig.expiretime = result.expiretime;
                                MainWindow.Pub_Initialize.SetLoginUIViewItem();
                            }
                        }

                        Properties.Settings.Default.Save();

                        // The mask layer is removed after Close so the main window becomes usable
                        // again.
                        this.Close();
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Switching the payment method sets PayMentModel before QRPayCode reads it, so the new QR
        /// code uses the chosen channel (1 = Alipay).
        /// </summary>
        private void RabZfbPay_Checked(object sender, RoutedEventArgs e)
        {
            PayMentModel = 1;
            QRPayCode((int)_tempActualAmount);
        }

        private void RabWxPay_Checked(object sender, RoutedEventArgs e)
        {
            PayMentModel = 0;
            QRPayCode((int)_tempActualAmount);
        }

        /// <summary>
        /// Fires every 10 ms; 100 ticks make one second. With 125 seconds left and a counter of 40,
        /// the display reads 02:05:400.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_isTimerRunning)
            {
                return;
            }

            try
            {
                // 每10毫秒计数一次，满100减一秒
                _millisecondCounter++;
                // The second is taken away on the tick that wraps the counter, so the display
                // drops from x:00:990 to x-1:59:000 style values in step.
                if (_millisecondCounter >= 100)
                {
                    _millisecondCounter = 0;
                    _remainingTimeInSeconds--;
                }

                // 检查是否到达倒计时结束
                if (_remainingTimeInSeconds <= 0 && _millisecondCounter == 0)
                {
                    // The flag is cleared before Stop so that ticks already queued do nothing.
                    _isTimerRunning = false;
                    try
                    {
                        this.timer?.Stop();
                    }
                    catch { }
                    // 倒计时结束，显示00:00并关闭窗口
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Tbkmm.Text = "00";
                                Tbkss.Text = "00";
                                Tbkfff.Text = "001";
                                Close();
                            }));
                }
                else
                {
                    // 更新倒计时文本
                    int minutes = (int)(_remainingTimeInSeconds / 60);
                    int seconds = (int)(_remainingTimeInSeconds % 60);

                    int milliseconds = _millisecondCounter * 10;

                    // BeginInvoke does not wait, which keeps the 10 ms timer thread from blocking
                    // on the UI.
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate

                    {
                        Tbkmm.Text = $"{minutes:D2}";
                        Tbkss.Text = $"{seconds:D2}";
                        Tbkfff.Text = $"{milliseconds:D3}";
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
        }

        /// <summary>
        /// Stops both the countdown and the polling timer; without this, polling would keep
        /// querying the server after the window is gone.
        /// </summary>
        private void LedCouponWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                _isTimerRunning = false;

                timer?.Stop();
                timer?.Close();
                timer?.Dispose();

                _timer?.Stop();
                _timer?.Close();
                _timer?.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Centers the window, then replaces any earlier countdown timer, detaching its handler
        /// first so a repeated Loaded cannot leave two timers driving the same labels.
        /// </summary>
        private void LedCouponWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Win32_WindowHandle.CenterWindowToTarget(this, 0);

                if (this.timer != null)
                {
                    this.timer.Elapsed -= Timer_Elapsed;
                    this.timer?.Stop();
                    this.timer?.Dispose();
                }
                this.timer = new System.Timers.Timer();
                this.timer.Interval = 10;
                this.timer.Elapsed += Timer_Elapsed;
                // The QR request is started before the countdown so the order exists as early as
                // possible; QRPayCode returns at once because its work runs on a worker thread.
                QRPayCode((int)_tempActualAmount);
                this.timer?.Start();

            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TermsOfServiceWindow ws = new TermsOfServiceWindow();
            ws.ShowDialog();
        }

        /// <summary>
        /// Plain close; the Closed handler takes care of the timers.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private string wszProductDescription; //商品描述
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

        /// <summary>
        /// Shows the loading image, writes the displayed price for the product, disables SPPay and
        /// then requests an order on a worker thread; SPPay is re-enabled in the finally block
        /// whatever the outcome.
        /// </summary>
        public void QRPayCode(int tempCouponValue = 0)
        {
            this.image.Source = new BitmapImage(new Uri(ImagePath));

            string tempPath = Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title);
            // Displayed price: "3001" shows 28, "3003" shows 58, any other product shows 78; the
            // amount actually charged comes from the server call below.
            if (ProductId == "3001")
            {
                this.runActualAmount1.Text = "28";
                this.runActualAmount2.Text = "28";
            }
            else if (ProductId == "3003")
            {
                this.runActualAmount1.Text = "58";
                this.runActualAmount2.Text = "58";
            }
            else
            {
                this.runActualAmount1.Text = "78";
                this.runActualAmount2.Text = "78";
            }

            // Stops the user from switching method while a request is running; the worker
            // re-enables it.
            SPPay.IsEnabled = false;

            // User id falls back in order: config openid, then the device user's openid, then the
            // global guid, so an empty openid still yields an id.
            string userid = AssemblyInfoHelpBase.UserConfig?.openid;
            if (userid == null || (string.IsNullOrWhiteSpace(userid)))
            {
                var tempData = AssemblyInfoHelpBase.GetDeviceuser();
                if (tempData != null)
                {
                    userid = tempData.openid;
                }
                else
                {
                    userid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                }
            }
            OpenVipGuid = userid;

            string Qr = string.Empty;
            // Config and ini values are read on the UI thread before the worker starts and are
            // captured by the lambda.
            string tempVersion = AssemblyInfoHelpBase.Version;
            string tempOC = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC", "Node");
            string tempBY = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("by", "Node");

            int tempCoupon = tempCouponValue;
            // PayMentModel is read inside the worker, so it uses the value current when the thread
            // runs; a PayMentModel other than 0 or 1 leaves Qr empty and only SPPay is re-enabled.
            Thread thread = new Thread(() =>
            {
                try
                {
                    if (PayMentModel == 0)
                    {
                        Qr = resourceclass.Wx(int.Parse(ProductId), wszProductDescription, AssemblyInfoHelpBase.DeviceCode, "YOUR_APP_ID", tempOC, tempBY, userid, tempVersion, AssemblyInfoHelpBase.Ptype, tempCoupon);
                    }
                    else if (PayMentModel == 1)
                    {
                        Qr = resourceclass.ZFB(int.Parse(ProductId), wszProductDescription, AssemblyInfoHelpBase.DeviceCode, "YOUR_APP_ID", tempOC, tempBY, userid, tempVersion, AssemblyInfoHelpBase.Ptype, tempCoupon);
                    }
                    // An empty reply shows nothing; only a parsed reply without result "200" or
                    // without url2 shows the network error message.
                    if (!string.IsNullOrWhiteSpace(Qr))
                    {

                        ResourceModel obj = JsonConvert.DeserializeObject<ResourceModel>(Qr);
                        if (obj.result == "200" && !string.IsNullOrWhiteSpace(obj.url2))
                        {
                            QRCodeEncoder encoder = new QRCodeEncoder
                            {
                                QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,   //编码方式(注意：BYTE能支持中文，ALPHA_NUMERIC扫描出来的都是数字)
                                QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M,     //误差校正水平
                                QRCodeVersion = 0,       //版本(注意：设置为0主要是防止编码的字符串太长时发生错误)
                                QRCodeScale = 5 //大小(值越大生成的二维码图片像素越高)
                            };

                            // 生成二维码
                            using Bitmap bitmap = encoder.Encode(obj.url2, System.Text.Encoding.Default);

                            // Each QR code gets a new GUID file name in a per-application temp
                            // folder, so older images are not overwritten while still shown.
                            tempPath = Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title);
                            Directory.CreateDirectory(tempPath);
                            string fileFullName = Path.Combine(tempPath, $"{Guid.NewGuid():N}.jpg");
                            bitmap.Save(fileFullName);

                            PayImgPath = fileFullName;

                            // BitmapImage is created on the UI thread because WPF objects belong
                            // to the thread that makes them.
                            this.Dispatcher.Invoke(new Action(delegate
                            {
                                this.image.Source = new BitmapImage(new Uri(PayImgPath));
                            }));

                            // Polling starts only after the image is shown, using the order number
                            // from the same reply.
                            StartPolling(obj.orderno);

                        }
                        else
                        {
                            MessageBox.Show("网络异常！");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelpBase.LogException(ex, "error_log");
                    MessageBox.Show("网络异常！");
                }
                finally
                {
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        SPPay.IsEnabled = true;
                    }));
                }

            });
            thread.Start();
        }

        #region 轮询付款

        /// <summary>
        /// StopPolling runs first so a new QR code replaces, rather than adds to, the polling of an
        /// earlier order.
        /// </summary>
        private void StartPolling(string orderno)
        {
            this.Orderno = orderno;
            // 创建一个新的定时器
            StopPolling();
            _timer = new System.Timers.Timer(4 * 1000);
            _timer.Elapsed += _timer_Elapsed;
            // Checks every 4 seconds; the Elapsed handler stops the timer before querying, so a
            // slow request never overlaps the next one.
            _timer?.Start();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer?.Stop();

            CheckPaymentStatus(this.Orderno);
        }
        /// <summary>
        /// On a reply of 1 the polling stops and the login state is updated; any other value
        /// restarts the timer for another 4-second wait.
        /// </summary>
        private void CheckPaymentStatus(object state)
        {
            string orderNumber = (string)state;

            int isVip = resourceclass.GetIsPaymentSuccess(orderNumber);
            if (isVip == 1)
            {
                IsPaymentSuccess = true;
                Console.WriteLine("支付成功！");

                StopPolling();
                try
                {

                    // Without a usable config, a new logintype "4" config is made from
                    // OpenVipGuid, falling back to the global guid when it is blank.
                    if (AssemblyInfoHelpBase.UserConfig == null || (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.code) && string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.username)))
                    {

                        if (string.IsNullOrWhiteSpace(OpenVipGuid))
                        {
                            OpenVipGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        }
                        UserConfingModel userConfig = new UserConfingModel()
                        {
                            username = OpenVipGuid,
                            logintype = "4",
                            openid = OpenVipGuid,
                            code = AssemblyInfoHelpBase.DeviceCode,
                            isreg = 1,
                            expiretime = null
                        };
                        AssemblyInfoHelpBase.UserConfig = userConfig;
                        SettingsDefaultHelpBase.IsLogin = true;
                        try
                        {
                            // The expiry time is fetched best-effort; if the call fails or returns
                            // null, expiretime stays null and the config is still saved.
                            LoginStateModel result = AssemblyInfoHelpBase.GetIsVIP(OpenVipGuid);
                            if (result != null)
                            {
                                userConfig.expiretime = result.expiretime;
                                AssemblyInfoHelpBase.UserConfig.expiretime = result.expiretime;
                            }
                        }
                        catch { }

                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(
                            JsonConvert.SerializeObject(userConfig)));

                        SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;

                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    }
                    else
                    {
                        // The device guid is kept in settings only for login types other than "2"
                        // and "3".
                        if(AssemblyInfoHelpBase.UserConfig.logintype != "2" && AssemblyInfoHelpBase.UserConfig.logintype != "3")
                        {
                            SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                        }

                        AssemblyInfoHelpBase.UserConfig.isreg = 1;

                        try
                        {
                            LoginStateModel result = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.UserConfig.openid);
                            if (result != null)
                            {
                                AssemblyInfoHelpBase.UserConfig.expiretime = result.expiretime;
                            }
                        }
                        catch { }
                        // The whole existing config is saved, with isreg set and the refreshed
                        // expiry.
                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(
                            JsonConvert.SerializeObject(AssemblyInfoHelpBase.UserConfig)));

                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    }
                    // Refreshes the main window's login display and removes its mask on the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                        MainWindow.Pub_Initialize.SetLoginUIViewItem();
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }));
                    // Closes this window; the timers are stopped by the Closed handler.
                    PaymentSuccessChange();
                }
                catch (Exception)
                {
                    // If anything above threw, the guest config is built again the same way, so a
                    // paid user without an account still ends up with a saved config.
                    if (AssemblyInfoHelpBase.UserConfig == null || (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.code) && string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.username)))
                    {
                        if (string.IsNullOrWhiteSpace(OpenVipGuid))
                        {
                            OpenVipGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        }
                        UserConfingModel userConfig = new UserConfingModel()
                        {
                            username = OpenVipGuid,
                            logintype = "4",
                            openid = OpenVipGuid,
                            code = AssemblyInfoHelpBase.DeviceCode,
                            isreg = 1,
                            expiretime = null
                        };
                        AssemblyInfoHelpBase.UserConfig = userConfig;
                        SettingsDefaultHelpBase.IsLogin = true;

                        try
                        {
                            LoginStateModel result = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.UserConfig.openid);
                            if (result != null)
                            {
                                userConfig.expiretime = result.expiretime;
                                AssemblyInfoHelpBase.UserConfig.expiretime = result.expiretime;
                            }
                        }
                        catch { }
                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(
                            JsonConvert.SerializeObject(userConfig)));

                        SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;

                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            MainWindow.Pub_Initialize.SetLoginUIViewItem();
                            if (AssemblyInfoHelpBase.UserConfig.logintype == "4")
                            {
                                MainWindow.Pub_Initialize.SetGRIDVIPVisibility(Visibility.Visible);
                            }
                        }));
                    }

                    // Called on both paths, so a paid order always closes the window.
                    PaymentSuccessChange();

                }


            }
            else
            {
                // Restarts the same timer instance for the next 4-second check.
                _timer?.Start();
            }
        }

        /// <summary>
        /// Setting _timer to null after Dispose lets StartPolling and the ?. calls treat polling as
        /// stopped.
        /// </summary>
        public void StopPolling()
        {
            try
            {
                _timer?.Stop();
                _timer?.Close();
                _timer?.Dispose();

                _timer = null;
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Builds an order number from the merchant prefix, a 14-digit local timestamp and the
        /// random number appended without padding, so the random part is 1 to 3 digits long.
        /// </summary>
        public static string GenerateOutTradeNo()
        {
            string orderNymber = $"{"YOUR_MERCHANT_ID"}{DateTime.Now.ToString("yyyyMMddHHmmss")}";
            Random rnd = new Random();
            int randomNumber = rnd.Next(999); // 生成一个0 ~ 998 的随机整数
            string result = orderNymber + randomNumber;

            return result; // 返回支付订单号
        }

        /// <summary>
        /// Leaves closing to the subscriber of ShutdownChange; the window itself is not closed
        /// here.
        /// </summary>
        private void BtnClose2_Click(object sender, RoutedEventArgs e)
        {
            ShutdownChange?.Invoke();
        }


        private void btnAI_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.PopupAI.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.PopupAI.IsOpen = false;
        }

        /// <summary>
        /// 支付成功切换用户
        /// </summary>
        private void PaymentSuccessChange()
        {
                
            Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    var tempData = AssemblyInfoHelpBase.UserConfig;
                    // Only logintype "4" users get the VIP grid shown; the mask is removed for
                    // every user.
                    if (tempData.logintype == "4")
                    {
                        MainWindow.Pub_Initialize.SetGRIDVIPVisibility(Visibility.Visible);
                    }
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    Close();
                }));
        }
    }

}
