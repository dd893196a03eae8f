/*
 * Runs the membership purchase window: it fills in the offer texts and price for the chosen
 * product, starts a ten-minute countdown, and asks the payment service on a background thread for
 * a payment link, which it draws as a QR code image. Each order number it gets is polled every
 * four seconds until the service reports it paid. A paid order updates the shared user
 * configuration in AssemblyInfoHelpBase and stores it encrypted, refreshes the main window and
 * closes this window. Two System.Timers timers share the window's state: one drives the countdown,
 * the other drives the polling, and both are stopped when the window closes.
 */
using Microsoft.Win32;
using Cyleto.MvvM.Models;
using Cyleto.MvvM.VM;
using Cyleto.MvvM.VM.Logins;
using static Cyleto.MvvM.VM.OpenVIPVM;
using Newtonsoft.Json;
using resourcelibrary;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ThoughtWorks.QRCode.Codec;
using Timer = System.Timers.Timer;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// OpenVIPWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class OpenVIPWindow2 : Window
    {
        /// <summary>
        /// Sends the payment requests and the paid-status queries.
        /// </summary>
        private resourceclass resourceclass = new resourceclass();
        /// <summary>
        /// Overwritten by the constructor. It is later passed through int.Parse on the worker
        /// thread, so a non-numeric value ends in the catch there and shows the network error box.
        /// </summary>
        string ProductId = "5004";
        /// <summary>
        /// Latest order number; the polling handler reads this property, not the value given to
        /// StartPolling.
        /// </summary>
        public string Orderno { get; set; }
        #region 计时器

        /// <summary>
        /// Countdown timer, created in the Loaded handler with a 10 ms interval.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Polling timer; StartPolling replaces it and StopPolling leaves it null.
        /// </summary>
        public Timer _timer;
        /// <summary>
        /// Cleared when time runs out or the window closes, so any Elapsed callback still queued
        /// returns without touching the UI.
        /// </summary>
        private bool _isTimerRunning = true;

        /// <summary>
        /// Whole seconds left, starting at 600.
        /// </summary>
        private long _remainingTimeInSeconds;
        /// <summary>
        /// Counts 10 ms ticks inside the current second, from 0 to 99.
        /// </summary>
        private int _millisecondCounter = 0;
        /// <summary>
        /// Raised only by BtnClose2, which is shown when the window is built with IsClose true;
        /// whoever subscribes decides what closing means.
        /// </summary>
        public event Action ShutdownChange;

        #endregion



        /// <summary>
        /// Picks which of the two close buttons is visible.
        /// </summary>
        private bool _IsClose;
        /// <summary>
        /// Cast to int before it is sent as the coupon value, so 12.9 is sent as 12.
        /// </summary>
        private double _tempActualAmount { get; set; }
        /// <summary>
        /// Account id used in the payment request; QRPayCode sets it, and the paid path uses it as
        /// username and openid when no user is logged in.
        /// </summary>
        private string OpenVipGuid;
        private string ImagePath = "pack://application:,,,/Images/QRCodeLoading.png";
        public bool IsPaymentSuccess { get; set; } = false;
        /// <summary>
        /// Path of the temporary QR image from the latest successful request.
        /// </summary>
        public string PayImgPath { get; private set; }
        /// <summary>
        /// 0 requests a WeChat Pay link and 1 an Alipay link; the radio button handlers set it.
        /// </summary>
        public int PayMentModel { get; set; }
        public OpenVIPWindow2(bool IsClose = false, double tempActualAmount = 0.0, string productId = "5004")
        {
            InitializeComponent();
            _tempActualAmount = tempActualAmount;

            _IsClose = IsClose;
            ProductId = productId;

            // BtnClose2 only raises ShutdownChange, while BtnClose closes this window itself.
            if (_IsClose)
            {
                //登录成功关闭本窗口
                rtg1.Visibility = Visibility.Visible;
                BtnClose2.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
            }
            else
            {
                rtg1.Visibility = Visibility.Collapsed;
                BtnClose2.Visibility = Visibility.Collapsed;
                BtnClose.Visibility = Visibility.Visible;
            }
            // Product "3001" gets one set of texts and every other id gets the other set; the
            // price is chosen separately in QRPayCode.
            if(productId== "3001")
            {

                TbkTile.Text = "一个月会员限时购";
                wszProductDescription = AssemblyInfoHelpBase.Title??"";
                TbxTitle2.Text = "解锁软件全部功能，超值特惠";
                tbkScanCodeMsg.Text = "一次购买，超值特惠";
                RunTitle.Text = "超值优惠限时，仅需";
            }
            else
            {
                TbkTile.Text = "永久会员限时特惠";
                wszProductDescription = AssemblyInfoHelpBase.Title ?? "";
                TbxTitle2.Text = "解锁软件全部功能，终身可用";
                tbkScanCodeMsg.Text = "超值选择，一次购买，终身使用";
                RunTitle.Text = "新用户限时特惠，仅需";
            }
            
            _remainingTimeInSeconds = 10 * 60; // 10分钟 * 60秒
            _millisecondCounter = 0;
            ProductId = productId;
            // Checking the WeChat button before its handler is attached means no QR request is
            // made here; the first request comes from the Loaded handler.
            rabWxPay.IsChecked = true;
            rabWxPay.Checked += RabWxPay_Checked;
            rabZfbPay.Checked += RabZfbPay_Checked;
        }
        //开通Vip接收支付回调
        private Cyleto.MvvM.VM.OpenVIPVM.PayCallbackDelegate m_callback;
        /// <summary>
        /// Treats any order status above 10, except 60, as paid. The first block runs synchronously
        /// on the UI thread and hides the window, and when no user is logged in it stores a
        /// logintype "4" account built from OpenVipGuid.
        /// </summary>
        private void PayCallback(int dwTicket, int iOderStatus, int iPayChanel)
        {
            if (iOderStatus > 10 && iOderStatus != 60)
            {
                try
                {
                    IsPaymentSuccess = true;
                    //执行支付成功后的回调处理
                    System.Console.WriteLine("支付成功！");

                    //关闭当前窗口并执行回调函数
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Hide();
                        //登录自动免注册功能实现
                        if (AssemblyInfoHelpBase.UserConfig == null || (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.code) && string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.username)))
                        {
                            OpenVipGuidHelperBase.SetOpenVipGuidData(OpenVipGuid);
                            SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                            UserConfingModel tempUserConfingModel = new UserConfingModel
                            {
                                username = OpenVipGuid,
                                logintype = "4",
                                openid = OpenVipGuid,
                                code = AssemblyInfoHelpBase.DeviceCode,
                                isreg = 1,
                                expiretime = null
                            };
                            AssemblyInfoHelpBase.UserConfig = tempUserConfingModel;
                            SettingsDefaultHelpBase.IsLogin = true;
                            MainWindow.Pub_Initialize.SetLoginUIViewItem();
                            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(tempUserConfingModel)));
                        }
                    }));
                    // Queued at idle priority so it runs after the hidden window and the refreshed
                    // login view are done. A logintype "4" user is shown the login window first,
                    // then the account details are read back from GetUserInfo.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig.logintype == "4")
                        {
                            LoginWindow temLoginWindow = new LoginWindow();
                            try
                            {
                                temLoginWindow.Owner = MainWindow.Pub_Initialize;
                            }
                            catch
                            {
                                //窗口所有者赋值失败
                            }

                            temLoginWindow.ShowDialog();
                        }

                        // All three fields must be present before GetUserInfo is called; otherwise
                        // the main window keeps the login view set above.
                        if (!string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.openid) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.username) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.logintype))
                        {
                            LoginStateModel loginStateModel = AssemblyInfoHelpBase.GetUserInfo(AssemblyInfoHelpBase.UserConfig?.openid, AssemblyInfoHelpBase.UserConfig?.username, AssemblyInfoHelpBase.UserConfig?.logintype);
                            if (loginStateModel != null)
                            {
                                AssemblyInfoHelpBase.UserConfig.isreg = loginStateModel.isreg;
                                AssemblyInfoHelpBase.UserConfig.expiretime = loginStateModel.expiretime;
                                MainWindow.Pub_Initialize.SetLoginUIViewItem();
                            }
                        }
                        // Saves the application settings changed through SettingsDefaultHelpBase
                        // before the window closes.
                        Cyleto.Properties.Settings.Default.Save();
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
        /// Each method change asks for a new payment link and a new order; StartPolling then moves
        /// the polling to that order.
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
        /// Runs on a thread-pool thread every 10 ms, so the UI changes go through the dispatcher.
        /// One hundred ticks make one second.
        /// </summary>
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_isTimerRunning)
                return;
            try
            {
                _millisecondCounter++;

                // Example: from 600 s, after 100 ticks the counter goes back to 0 and 599 s
                // remain, shown as 09:59:000.
                if (_millisecondCounter >= 100) // 当达到1000毫秒时减1秒
                {
                    _millisecondCounter = 0;
                    _remainingTimeInSeconds--;
                }
                // 当倒计时结束时关闭定时器和本窗口
                if (_remainingTimeInSeconds <= 0 && _millisecondCounter == 0)
                {
                    // The window is closed only when the seconds reach zero at the start of a
                    // second, so the last second still shows its ticks.
                    _isTimerRunning = false;
                    try
                    {
                        timer.Stop();
                    }
                    catch
                    {

                    }
                    // 在倒计时结束时关闭定时器和窗口的逻辑
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Sets the final display, then closes the window, which also runs the
                        // Closed handler.
                        Tbkmm.Text = "00";
                        Tbkss.Text = "00";
                        Tbkfff.Text = "001";
                        //执行超时后方法
                        this.Close();
                    }));
                }
                else
                {
                    // Example: 599 s gives 9 minutes and 59 seconds; counter 37 shows 370 in the
                    // third field.
                    int minutes = (int)(_remainingTimeInSeconds / 60);
                    int seconds = (int)(_remainingTimeInSeconds % 60);
                    // The third field counts up from 000 to 990 within each second while the
                    // seconds count down.
                    int milliseconds = _millisecondCounter * 10; // 每次增加10毫秒
                    // 在定时触发的方法中更新TextBlock的文本
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Tbkmm.Text = string.Format("{0:D2}", minutes);
                        Tbkss.Text = string.Format("{0:D2}", seconds);
                        Tbkfff.Text = string.Format("{0:D3}", milliseconds);
                    }));
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and the timer keeps running.
                LogHelpBase.LogException(ex);
            }
        }

        /// <summary>
        /// Stops both timers so neither the countdown nor the polling runs after the window is
        /// gone; the flag is cleared first so queued countdown ticks do nothing.
        /// </summary>
        private void LedCouponWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                this._isTimerRunning = false;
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
        /// Centers the window, then starts the first payment request and the countdown together.
        /// </summary>
        private void LedCouponWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Cyleto.Win32_WindowHandle.CenterWindowToTarget(this);

                // A repeated Loaded event first detaches and disposes the earlier countdown timer,
                // so two timers never tick the same counters.
                if (timer != null)
                {
                    timer.Elapsed -= Timer_Elapsed;
                    timer?.Stop();
                    timer?.Dispose();
                }

                timer = new Timer();
                timer.Interval = 10; // 设置定时器触发事件的间隔时间为10毫秒
                timer.Elapsed += Timer_Elapsed;
                // Uses the default method, WeChat Pay, since the constructor checked that button.
                QRPayCode((int)_tempActualAmount);
                //开启计时器
                timer?.Start();
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex);
            }
        }

        /// <summary>
        /// Opens the terms of service as a modal window.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TermsOfServiceWindow TOS = new TermsOfServiceWindow();
            TOS.ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Sent as the product description in the payment request; the constructor sets it from the
        /// application title, or to an empty string when the title is null.
        /// </summary>
        string wszProductDescription;

        /// <summary>
        /// DragMove throws when the left button is not down, for example on a right click, so the
        /// exception is ignored.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }
        /// <summary>
        /// Shows the loading image and the fixed price, then asks the service for a payment link on
        /// a new thread. On success it draws the QR image, shows it and starts polling the returned
        /// order.
        /// </summary>
        public void QRPayCode(int tempCouponValue = 0)
        {
            image.Source = new BitmapImage(new Uri(ImagePath));

            // QR images are written to a folder named after the application title under the user's
            // temp folder.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), AssemblyInfoHelpBase.Title);

            // The shown price depends only on the product id: "3001" shows 28, "3003" shows 58 and
            // any other shows 78.
            if(ProductId=="3001")
            {
                runActualAmount1.Text = "28";
                runActualAmount2.Text = "28";
            }
            else if (ProductId == "3003")
            {
                runActualAmount1.Text = "58";
                runActualAmount2.Text = "58";
            }
            else
            {
                runActualAmount1.Text = "78";
                runActualAmount2.Text = "78";
            }

            // The method buttons stay disabled until the request thread finishes, so only one
            // request is in flight at a time.
            SPPay.IsEnabled = false;
            // Account id order: the logged-in user's openid, then the device user's openid, then
            // GlobaOpenVipGuid.
            string userid = AssemblyInfoHelpBase.UserConfig?.openid;
            if (string.IsNullOrWhiteSpace(userid))
            {
                var tempUserConfig = AssemblyInfoHelpBase.GetDeviceuser();
                if (tempUserConfig != null)
                {
                    userid = tempUserConfig.openid;
                }
                else
                {
                    userid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                }
            }
            OpenVipGuid = userid;
            string Qr = string.Empty;
            string tempVersion = AssemblyInfoHelpBase.Version;
            // Ini values are read on the UI thread and captured for the worker thread.
            string tempOC = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC", "Node");
            string tempBY = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("by", "Node");
            int tempCoupon = tempCouponValue;
            // Qr stays empty when PayMentModel is neither 0 nor 1, so no image is drawn and only
            // the finally block runs.
            Thread thread0 = new Thread(() =>
            {
                try
                {
                    if (PayMentModel == 0)
                    {
                        Qr = resourceclass.Wx(int.Parse(ProductId), wszProductDescription, AssemblyInfoHelpBase.DeviceCode, "qfwcyleto", tempOC, tempBY, userid, tempVersion, AssemblyInfoHelpBase.Ptype,tempCoupon);
                    }
                    else if (PayMentModel == 1)
                    {
                        Qr = resourceclass.ZFB(int.Parse(ProductId), wszProductDescription, AssemblyInfoHelpBase.DeviceCode, "qfwcyleto", tempOC, tempBY, userid, tempVersion, AssemblyInfoHelpBase.Ptype, tempCoupon);
                    }
                    if (!string.IsNullOrWhiteSpace(Qr))
                    {
                        ResourceModel resourceModel = JsonConvert.DeserializeObject<ResourceModel>(Qr);
                        // Only result "200" with a non-blank url2 gives a QR code; anything else
                        // shows the network error box.
                        if (resourceModel.result == "200" && !string.IsNullOrWhiteSpace(resourceModel.url2))
                        {
                            QRCodeEncoder qRCodeEncoder = new QRCodeEncoder();
                            qRCodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                            qRCodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                            // Version 0 lets the encoder pick the QR version that fits the text;
                            // scale 5 draws each module as 5 by 5 pixels.
                            qRCodeEncoder.QRCodeVersion = 0;
                            qRCodeEncoder.QRCodeScale = 5;

                            // The link text is encoded with the system's default ANSI code page.
                            using System.Drawing.Bitmap img = qRCodeEncoder.Encode(resourceModel.url2, System.Text.Encoding.Default);

                            // A new GUID in "N" format gives every image its own file name, so an
                            // image still shown is never overwritten.
                            string randomFileName = Path.Combine(tempPath, string.Format("{0:N}.jpg", Guid.NewGuid()));

                            Directory.CreateDirectory(tempPath);
                            img.Save(randomFileName);
                            PayImgPath = randomFileName;
                            // Invoke waits until the UI thread shows the new image before polling
                            // starts.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                image.Source = new BitmapImage(new Uri(PayImgPath));
                            }));
                            StartPolling(resourceModel.orderno);
                        }
                        else
                        {
                            MessageBox.Show("网络异常！");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelpBase.LogException(ex);
                    MessageBox.Show("网络异常！");
                }
                finally
                {
                    // Re-enables the method buttons whether the request worked, failed or returned
                    // nothing.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SPPay.IsEnabled = true;
                    }));
                }
            });
            thread0.Start();
        }


        /// <summary>
        /// Stops any earlier polling first, so switching methods polls only the newest order.
        /// </summary>
        private void StartPolling(string orderno)
        {
            Orderno = orderno;
            StopPolling(); // 确保先停止之前的轮询
            _timer = new System.Timers.Timer(4000); // 每4秒触发一次
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        /// <summary>
        /// The timer is stopped before the check, so a slow status query never overlaps the next
        /// tick; CheckPaymentStatus starts it again when the order is unpaid.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer?.Stop();
            CheckPaymentStatus(Orderno);
        }

        /// <summary>
        /// 支付成功
        /// </summary>
        /// <param name="state"></param>
        private void CheckPaymentStatus(object state)
        {
            // Runs on a thread-pool thread. Only status 1 counts as paid; any other value restarts
            // the polling timer.
            string tempOrderno = (string)state;
            int tempSucc = resourceclass.GetIsPaymentSuccess(tempOrderno);
            if (tempSucc == 1)
            {
                //支付成功
                IsPaymentSuccess = true;
                //执行支付成功后的回调处理
                System.Console.WriteLine("支付成功！");
                // Stops and disposes the polling timer, so no further checks run after a paid
                // result.
                StopPolling();
                try
                {
                    // Without a logged-in user, a logintype "4" account is made from OpenVipGuid,
                    // falling back to GlobaOpenVipGuid when it is blank.
                    if (AssemblyInfoHelpBase.UserConfig == null || (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.code) && string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.username)))
                    {
                        if (string.IsNullOrWhiteSpace(OpenVipGuid))
                        {
                            OpenVipGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        }
                        UserConfingModel tempUserConfingModel = new UserConfingModel
                        {
                            username = OpenVipGuid,
                            logintype = "4",
                            openid = OpenVipGuid,
                            code = AssemblyInfoHelpBase.DeviceCode,
                            isreg = 1,
                            expiretime = null
                        };
                        AssemblyInfoHelpBase.UserConfig = tempUserConfingModel;
                        SettingsDefaultHelpBase.IsLogin = true;
                        // The expiry time from GetIsVIP is written to both the new model and the
                        // shared configuration; a failed query leaves it null.
                        try
                        {
                            LoginStateModel tempMdl = AssemblyInfoHelpBase.GetIsVIP(OpenVipGuid);
                            if (tempMdl != null)
                            {
                                tempUserConfingModel.expiretime = tempMdl.expiretime;
                                AssemblyInfoHelpBase.UserConfig.expiretime = tempMdl.expiretime;
                            }
                        }
                        catch { }
                        // The configuration is stored as JSON encrypted by EncryptionHelperBase.
                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(tempUserConfingModel)));
                        SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    }
                    else
                    {
                        // Users with logintype "2" or "3" leave the stored OpenVipGuid unchanged.
                        if (AssemblyInfoHelpBase.UserConfig != null && AssemblyInfoHelpBase.UserConfig.logintype != "2" && AssemblyInfoHelpBase.UserConfig.logintype != "3")
                        {
                            SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                        }
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;

                        try
                        {
                            LoginStateModel tempMdl = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.UserConfig.openid);
                            if (tempMdl != null)
                            {
                                AssemblyInfoHelpBase.UserConfig.expiretime = tempMdl.expiretime;
                            }
                        }
                        catch { }
                        // Saves the whole current configuration again with the new registration
                        // flag and expiry time.
                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(AssemblyInfoHelpBase.UserConfig)));
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    }
                    // UI updates must run on the UI thread; Invoke waits for them before
                    // PaymentSuccessChange is called.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                        MainWindow.Pub_Initialize.SetLoginUIViewItem();
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    }));
                    PaymentSuccessChange();
                }
                catch (Exception ex)
                {
                    // After any error in the paid path, a user who is still not logged in gets the
                    // same logintype "4" setup; in every case the window is then closed through
                    // PaymentSuccessChange.
                    if (AssemblyInfoHelpBase.UserConfig == null || (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.code) && string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.username)))
                    {
                        if (string.IsNullOrWhiteSpace(OpenVipGuid))
                        {
                            OpenVipGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        }
                        UserConfingModel tempUserConfingModel = new UserConfingModel
                        {
                            username = OpenVipGuid,
                            logintype = "4",
                            openid = OpenVipGuid,
                            code = AssemblyInfoHelpBase.DeviceCode,
                            isreg = 1,
                            expiretime = null
                        };
                        AssemblyInfoHelpBase.UserConfig = tempUserConfingModel;
                        SettingsDefaultHelpBase.IsLogin = true;
                        try
                        {
                            LoginStateModel tempMdl = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.UserConfig.openid);
                            if (tempMdl != null)
                            {
                                tempUserConfingModel.expiretime = tempMdl.expiretime;
                                AssemblyInfoHelpBase.UserConfig.expiretime = tempMdl.expiretime;
                            }
                        }
                        catch { }
                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(tempUserConfingModel)));
                        SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MainWindow.Pub_Initialize.SetLoginUIViewItem();
                            if (AssemblyInfoHelpBase.UserConfig.logintype == "4")
                            {
                                MainWindow.Pub_Initialize.SetGRIDVIPVisibility(Visibility.Visible);
                            }
                        }));
                    }
                    PaymentSuccessChange();
                }
            }
            else
            {
                // Unpaid orders are checked again 4000 ms later.
                _timer?.Start();
            }
        }
        /// <summary>
        /// 关闭轮询定时器
        /// </summary>
        public void StopPolling()
        {
            // Safe to call repeatedly, because every call is null-conditional.
            _timer?.Stop();
            _timer?.Close();
            _timer?.Dispose();
            // Clearing the field makes later _timer?.Start() calls do nothing.
            _timer = null; // 释放定时器资源
        }
        /// <summary>
        /// Builds ten zeros, the current local time as 14 digits and a random number from 0 to 998
        /// without zero padding, so the result is 25 to 27 characters long.
        /// </summary>
        public static string GenerateOutTradeNo()
        {
            string usid = "0000000000";
            // 创建 Random 对象
            Random random = new Random();

            // 生成随机数
            int randomNumber = random.Next(999); // 生成 0 到 998 之间的随机数

            // 构造随机数字符串，包含当前日期时间和随机数
            string randomDigits = $"{usid}{DateTime.Now.ToString("yyyyMMddHHmmss")}{randomNumber}";

            // 返回生成的随机数字符串
            return randomDigits;
        }
        /// <summary>
        /// Leaves closing to the ShutdownChange subscriber.
        /// </summary>
        private void BtnClose2_Click(object sender, RoutedEventArgs e)
        {
            ShutdownChange?.Invoke();
        }

        /// <summary>
        /// The AI popup is shown only while the pointer is over the button.
        /// </summary>
        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            PopupAI.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            PopupAI.IsOpen = false;
        }

        /// <summary>
        /// Shows the member area for logintype "4" users, removes the main window's mask and closes
        /// this window, which stops the countdown timer.
        /// </summary>
        private void PaymentSuccessChange()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (AssemblyInfoHelpBase.UserConfig.logintype == "4")
                {
                    MainWindow.Pub_Initialize.SetGRIDVIPVisibility(Visibility.Visible);
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                this.Close();
            }));
        }
    }
}
