/*
 * Runs a ten-minute limited-time membership purchase dialog. On load it starts a 10 ms countdown
 * timer and requests a payment link for the selected wallet. The returned link becomes a QR image
 * in the temp folder, which the bound Image shows through PayImgPath. Once an order number comes
 * back, a second timer asks every four seconds whether that order is paid. On success the
 * PaymentSuccessChange handler built in the constructor hides the window, saves a device-bound
 * login if none exists and refreshes membership data, while the checking path launches the
 * configured executable and shuts the application down with exit code 1.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using ThoughtWorks.QRCode.Codec;
using uninstStay;
using Cyleto.MvvM.Models;
using Cyleto.MvvM.VM;
using uninstStay.MvvM.VM;
using Newtonsoft.Json.Linq;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;



namespace uninstStay.StaticForm
{
    /// <summary>
    /// OpenVIPWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class OpenVIPWindow2 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 通知窗口完成支付
        /// </summary>
        public PaymentSuccessEventHandler PaymentSuccessChange;
        /// <summary>
        /// 属性变更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 自定义属性
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// 支付回调（委托）
        /// </summary>
        private PayCallbackDelegate m_callback;
        /// <summary>
        /// 客户guid
        /// </summary>
        private string _openVipGuid;
        /// <summary>
        /// 是否关闭软件转跳购买窗口
        /// </summary>
        private bool _IsClose;
        /// <summary>
        /// 产品ID
        /// </summary>
        public int ProductId { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string Orderno { get; set; }
        /// <summary>
        /// 购买成功
        /// </summary>
        public bool IsPaymentSuccess { get; set; }

        /// <summary>
        /// Starts on the bundled loading image so the QR area is not blank before the first code
        /// arrives; QRPayCode resets it to the same image on every request.
        /// </summary>
        private string _payImgPath = "pack://application:,,,/Images/QRCodeLoading.png";
        /// <summary>
        /// 微信支付的支付二维码 
        /// </summary>
        public string PayImgPath { get => _payImgPath; set { _payImgPath = value; this.OnPropertyChanged("PayImgPath"); } }
        /// <summary>
        /// Kept false while a payment link request is in flight and set back to true in that
        /// request's finally block, whatever its outcome.
        /// </summary>
        private bool _IsEnabledQRPayCode=true;
        /// <summary>
        /// 能否交互二维码信息
        /// </summary>
        public bool IsEnabledQRPayCode { get => _IsEnabledQRPayCode; set { _IsEnabledQRPayCode = value; this.OnPropertyChanged("IsEnabledQRPayCode"); } }
        /// <summary>
        /// 客户guid
        /// </summary>
        public string OpenVipGuid { get { return _openVipGuid; } set { _openVipGuid = value; this.OnPropertyChanged("OpenVipGuid"); } }

        /// <summary>
        /// 支付方式：0：微信扫码，1:支付宝支付
        /// </summary>
        public int PayMentModel { get; set; }

        /// <summary>
        /// 通知主程序关闭
        /// </summary>
        public event Action ShutdownChange;

        /// <summary>
        /// 设置价格变化组件
        /// </summary>
        public ObservableCollection<VipPriceViewModel> VipPriceObc { get; set; } = new ObservableCollection<VipPriceViewModel>();

        /// <summary>
        /// 实际支付
        /// </summary>
        private double _tempActualAmount { get; set; }

        /// <summary>
        /// 支付接口
        /// </summary>
        private resourcelibrary.resourceclass resourceclass = new resourcelibrary.resourceclass();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="IsClose">是否关闭软件转跳购买窗口</param>
        public OpenVIPWindow2(bool IsClose = false, double tempActualAmount = 0)
        {
            InitializeComponent();

            this.TbkTile.Text = AppConfig.time+"会员限时购";
            this.TbxTitle2.Text= "解锁软件全部功能，超值特惠";
            this.tbkScanCodeMsg.Text= "一次性购买，无自动续费";
            this.RunTitle.Text = "超值优惠限时，仅需";


            this.m_callback = new OpenVIPWindow2.PayCallbackDelegate(this.PayCallback);

            // Checked is set before the handlers below are attached, so this does not trigger a QR
            // request; the first request comes from LedCouponWindow_Loaded instead.
            this.rabWxPay.IsChecked = true;

            this.rabWxPay.Checked += rabWxPay_Checked;
            this.rabZfbPay.Checked += rabZfbPay_Checked;
            // Invoked from CheckPaymentStatus on the polling timer's thread, so all window and
            // settings work is marshalled to the UI dispatcher.
            this.PaymentSuccessChange += (() => {
                // Invoke blocks until the window is hidden and any new credentials are stored, so
                // the idle-priority sync queued below reads the updated UserConfig.
                this.Dispatcher.Invoke(new Action(() => {
                    this.Hide();

                    #region 写入用户凭据
                    var userConfig = AssemblyInfoHelpBase.UserConfig;
                    // Credentials are only written when there is no user config, or it has neither
                    // a code nor a username, so an existing login is not overwritten by the
                    // generated GUID.
                    if (userConfig == null || (string.IsNullOrWhiteSpace(userConfig?.code) && string.IsNullOrWhiteSpace(userConfig?.username)))
                    {
                        OpenVipGuidHelperBase.SetOpenVipGuidData(this.OpenVipGuid);//个人的guid
                        SettingsDefaultHelpBase.OpenVipGuid = this.OpenVipGuid;
                        // The generated GUID serves as both username and openid, tied to this
                        // machine's DeviceCode, with isreg 1 and no expiry until the server sync
                        // below fills it in.
                        var userData = new UserConfingModel()
                        {
                            username = this.OpenVipGuid,
                            logintype = "4",
                            openid = this.OpenVipGuid,
                            code = AssemblyInfoHelpBase.DeviceCode,
                            isreg = 1,
                            expiretime = null,
                        };
                        AssemblyInfoHelpBase.UserConfig = userData;
                        SettingsDefaultHelpBase.IsLogin = true;
                        // Persists the same model that is held in memory, as encrypted JSON.
                        UserConfigHelperBase.SetUserData(Cyleto.EncryptionHelperBase.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(userData)));
                    }
                    #endregion
                }));
                // ApplicationIdle lets pending UI work finish before the server round trip and the
                // final close.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    #region //同步数据
                    var userConfig = AssemblyInfoHelpBase.UserConfig;
                    // GetUserInfo is only called when openid, username and logintype are all
                    // present; otherwise the locally built isreg and expiretime stay as written.
                    if (!string.IsNullOrWhiteSpace(userConfig?.openid) && !string.IsNullOrWhiteSpace(userConfig?.username) && !string.IsNullOrWhiteSpace(userConfig?.logintype))
                    {
                        var user = AssemblyInfoHelpBase.GetUserInfo(userConfig?.openid, userConfig?.username, userConfig?.logintype);
                        if (user != null)
                        {
                            userConfig.isreg = user.isreg;
                            userConfig.expiretime = user.expiretime;
                        }
                    }
                    #endregion

                    // The trial flag is cleared even when the sync was skipped or returned null.
                    Cyleto.Properties.Settings.Default.IsTrial = false;
                    Cyleto.Properties.Settings.Default.Save();

                    this.Close();
                }));
            });
            this.DataContext = this;



            this._tempActualAmount = tempActualAmount;

            _IsClose = IsClose;
            // rtg1 is a translucent overlay that ignores hit tests, so showing it dims the dialog
            // without blocking clicks.
            if (_IsClose)
            {
                this.rtg1.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.rtg1.Visibility = System.Windows.Visibility.Collapsed;
            }



            // 600 seconds plus a centisecond counter. The XAML starts the labels at 10, 00 and
            // 000, and Timer_Elapsed rewrites them from here.
            _remainingTimeInSeconds = 10*60 ;
            _millisecondCounter = 0;



        }

        /// <summary>
        /// Switching wallet requests a new link and QR image for the same amount; once that request
        /// succeeds, its order replaces the one being polled.
        /// </summary>
        private void rabZfbPay_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PayMentModel = 1;
            this.QRPayCode(_tempActualAmount);
        }

        private void rabWxPay_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PayMentModel = 0;
            this.QRPayCode(_tempActualAmount);
        }

        private void PayCallback(int dwTicket, int iOderStatus, int iPayChanel)
        {

            return;
        }

        /// <summary>
        /// Seconds left in the offer; only Timer_Elapsed decrements it, once every 100 ticks.
        /// </summary>
        private long _remainingTimeInSeconds;
        private int _millisecondCounter;
        /// <summary>
        /// Runs on a thread-pool thread every 10 ms, so the counters are updated here and the
        /// labels go through the dispatcher. After 100 ticks (about one second) a second is taken
        /// off. For example, at 599 s and counter 37 the labels read 09, 59 and 370.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // 更新毫秒计数器
            _millisecondCounter++;
            if (_millisecondCounter >= 100)
            {
                _millisecondCounter = 0;
                _remainingTimeInSeconds--;
            }

            // 检查剩余时间是否为零
            if (_remainingTimeInSeconds <= 0 && _millisecondCounter == 0)
            {
                // 停止定时器，避免继续执行
                timer.Stop();

                // 更新界面
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tbkmm.Text = "00";
                    Tbkss.Text = "00";
                    Tbkfff.Text= "001";

                }));
            }
            else
            {
                // 计算剩余时间的分钟、秒数和厘秒数
                int minutes = (int)(_remainingTimeInSeconds / 60);
                int seconds = (int)(_remainingTimeInSeconds % 60);
                // The counter counts 10 ms ticks, so multiplying by 10 gives 0 to 990, padded to
                // three digits.
                int milliseconds = (_millisecondCounter*10);

                // 更新界面
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Tbkmm.Text = $"{minutes:D2}";
                    Tbkss.Text = $"{seconds:D2}";
                    Tbkfff.Text = $"{milliseconds:D3}";
                }));
            }
        }

        /// <summary>
        /// Countdown timer; its interval and Elapsed handler are set in LedCouponWindow_Loaded, not
        /// here.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();                       // 定义定时器

        /// <summary>
        /// Stops and releases the countdown timer when the window closes, so no further ticks
        /// update the labels.
        /// </summary>
        private void LedCouponWindow_Closed(object sender, EventArgs e)
        {
            timer?.Stop();
            timer?.Close();
            timer?.Dispose();
        }

        private string ImagePath = "pack://application:,,,/Images/QRCodeLoading.png";

        /// <summary>
        /// Centers the window, wires the countdown, requests the first QR code and only then starts
        /// the countdown. A non-positive constructor amount falls back to QRPayCode's default of 39
        /// for the displayed price.
        /// </summary>
        private void LedCouponWindow_Loaded(object sender, RoutedEventArgs e)
        {

            Win32_WindowHandle.CenterWindowToTarget(this);

            #region 记录剩余时间
            //定时提示剩余时间
            timer.Interval = 10;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);

            #region 二维码生成
            if (this._tempActualAmount <= 0)
            {
                this.QRPayCode();
            }
            else
            {
                this.QRPayCode(this._tempActualAmount);
            }
            #endregion

            timer.Start();
            #endregion

        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var window = new TermsOfServiceWindow();
            window.ShowDialog();
        }

        /// <summary>
        /// Closes the dialog and ends the whole application with exit code 1.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //软件关闭
            this.Close();

            System.Windows.Application.Current?.Shutdown(1);


        }

        /// <summary>
        /// DragMove throws when the left mouse button is not down, for example on a right-click, so
        /// the exception is swallowed.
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
        /// 生成支付二维码并开始检测订单
        /// </summary>
        /// <param name="_tempActualAmount">实际支付金额</param>
        public void QRPayCode(double _tempActualAmount = 39)
        {
            // Shows the loading image while a new link is fetched, replacing any previous QR code.
            this.PayImgPath = "pack://application:,,,/Images/QRCodeLoading.png";
            var tempPath = Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title);


            // int.Parse throws here, before the background task starts, if productID is not a
            // whole number; IsEnabledQRPayCode then keeps its previous value.
            int productid = int.Parse(AppConfig.productID);

            // The amount only sets the two displayed prices; neither wallet request below receives
            // it.
            this.runActualAmount1.Text = _tempActualAmount.ToString();
            this.runActualAmount2.Text = _tempActualAmount.ToString();

            this.IsEnabledQRPayCode = false;
            // The network call, QR encoding and file write run on a thread-pool thread; PayImgPath
            // and IsEnabledQRPayCode raise PropertyChanged from there and the binding picks up the
            // change.
            Task.Factory.StartNew(() =>
            {
                try
                {


                    // Reuses the stored openid when one exists; otherwise a fresh 32-hex-digit
                    // GUID becomes the buyer id and is kept in OpenVipGuid for the success handler
                    // to save.
                    var openid = AssemblyInfoHelpBase.UserConfig?.openid;
                    if (string.IsNullOrWhiteSpace(openid))
                    {
                        openid = Guid.NewGuid().ToString("N");
                        this.OpenVipGuid = openid;
                    }


                    string Ret = string.Empty;
                    var productVersion = AssemblyInfoHelpBase.Version;


                    // OC and by are read from the Node section of the configuration ini and passed
                    // to the payment call unchanged.
                    var OC = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC", "Node");
                    var by = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("by", "Node");

                    var versionType = 0;

                    // PayMentModel 0 calls Wx and 1 calls ZFB; any other value returns without a
                    // request, and the finally block still re-enables the QR area.
                    if (PayMentModel == 0)
                    {
                        Ret = resourceclass.Wx(productid, AssemblyInfoHelpBase.Title, AssemblyInfoHelpBase.DeviceCode, "OptimizeKing360", OC, by, openid, productVersion, AssemblyInfoHelpBase.Ptype, versionType);
                    }
                    else if (PayMentModel == 1)
                    {

                        Ret = resourceclass.ZFB(productid, AssemblyInfoHelpBase.Title, AssemblyInfoHelpBase.DeviceCode, "OptimizeKing360", OC, by, openid, productVersion, AssemblyInfoHelpBase.Ptype, versionType);
                    }
                    else
                    {
                        return;
                    }

                    if (Ret != null && !string.IsNullOrWhiteSpace(Ret))
                    {
                        var resource = Newtonsoft.Json.JsonConvert.DeserializeObject<ResourceModel>(Ret);
                        // Only a result of "200" with a non-empty url2 produces a QR code; any
                        // other response leaves the loading image in place and starts no polling.
                        if (resource.result == "200" && !string.IsNullOrWhiteSpace(resource.url2))
                        {
                            // Byte mode with medium error correction, drawn at a scale of 5.
                            var qrCode = new QRCodeEncoder() { QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE, QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M, QRCodeVersion = 0, QRCodeScale = 5 };    //  申明二维码的大小
                            using var image = qrCode.Encode(resource.url2, Encoding.Default);          //  生成二维码图片


                            tempPath = Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title);
                            FileHelpBase.CreateDirectory(tempPath);

                            // Each code gets a new GUID file name, so switching wallets never
                            // overwrites an image the binding may still be showing.
                            var imagePath = Path.Combine(tempPath, string.Format("{0:N}.jpg", Guid.NewGuid()));
                            image.Save(imagePath);


                            // Changing PayImgPath is what makes the bound Image show the new code.
                            this.PayImgPath = imagePath;

                            // Polling starts only after the image is ready, and StartPolling
                            // discards any earlier order's timer.
                            this.StartPolling(resource.orderno);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the request, JSON parsing or image saving are logged and leave
                    // the loading image showing.
                    App.LogException(ex);

                    return;
                }
                finally
                {
                    this.IsEnabledQRPayCode = true;
                }


            });
        }

        #region 支付请求
        /// <summary>
        /// 检测频率
        /// </summary>
        private readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(4);

        /// <summary>
        /// 订单检测定时器
        /// </summary>
        public System.Timers.Timer _timer = new System.Timers.Timer();

        /// <summary>
        /// Records the order number, stops any existing checking timer and starts a fresh one that
        /// fires after four seconds; each tick is handled by _timer_Elapsed.
        /// </summary>
        private void StartPolling(string orderno)
        {
            #region 开始监控
            this.Orderno = orderno;

            this.StopPolling();
            //定时检测
            this._timer = new System.Timers.Timer(PollingInterval.TotalMilliseconds);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
            #endregion
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped before the status request so a slow request cannot overlap the
            // next tick. CheckPaymentStatus restarts it while the order is unpaid, so the real
            // spacing is four seconds plus the request time.
            _timer?.Stop();
            CheckPaymentStatus(this.Orderno);
        }

        /// <summary>
        /// 检测订单支付状况
        /// </summary>
        /// <param name="state"></param>
        private void CheckPaymentStatus(object state)
        {
            var orderno = (string)state;

            var Result = resourceclass.GetIsPaymentSuccess(orderno);

            // Only a result of 1 counts as paid; every other value schedules another check.
            if (Result == 1)
            {
                this.IsPaymentSuccess = true;
                Console.WriteLine("支付成功！");
                // Stopping and nulling the timer first means no further check runs for this order.
                this.StopPolling();

                // Raises the constructor's handler, which blocks on the UI thread while the login
                // is written.
                this.PaymentSuccessChange?.Invoke();

                #region 启动软件


                // exeName is looked up next to this assembly and started only if that file exists;
                // an empty exeName skips the launch.
                var path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                if (!string.IsNullOrWhiteSpace(AppConfig.exeName))
                {
                    var exePath = Path.Combine(path, AppConfig.exeName);//保存路径
                    if (File.Exists(exePath))
                    {
                        App.StartExe(exePath);
                    }
                }
                #endregion

                // Closing and shutting down go through BeginInvoke because this code runs on the
                // timer thread; the exit code is 1, as with the close button.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Close();
                    System.Windows.Application.Current?.Shutdown(1);
                }));

            }
            else
            {
                // _timer is null here if StopPolling ran in the meantime, and then nothing
                // restarts.
                _timer?.Start();
            }
        }

        /// <summary>
        /// 停止检测
        /// </summary>
        public void StopPolling()
        {
            // Can be called repeatedly, because every step tolerates a null timer; nulling it lets
            // StartPolling create a new one.
            _timer?.Stop();
            _timer?.Close();
            _timer?.Dispose();
            _timer = null;
        }

        #endregion

        #region 支付窗口

        /// <summary>
        /// 生成订单
        /// </summary>
        /// <returns></returns>
        public static string GenerateOutTradeNo()
        {
            // Joins the fixed prefix text, the current local time to the second and a random
            // number from 0 to 998, which is not zero-padded.
            System.Random rd = new Random();
            var outTradeNo = string.Format("{0}{1}{2}", "YOUR_MCH_ID", DateTime.Now.ToString("yyyyMMddHHmmss"), rd.Next(999));
            return outTradeNo;
        }
        #endregion



        #region 显示其它

        /// <summary>
        /// 展示Image
        /// </summary>
        /// <param name="imagePath"></param>
        private void imageSource(string imagePath)
        {
            // Disposes the previous bitmap's stream before replacing it. OnLoad caching reads the
            // file fully during EndInit, and Freeze makes the bitmap usable from any thread.
            if (this.image.Source is BitmapImage oldImage)
            {
                oldImage.StreamSource?.Dispose();
                this.image.Source = null;
            }

            var bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(imagePath);
            bi.EndInit();
            bi.Freeze();
            this.image.Source = bi;
        }

        #endregion

        #region 退出
        private void BtnClose2_Click(object sender, RoutedEventArgs e)
        {
            // Leaves exiting to the subscribers of ShutdownChange; if nothing is subscribed, this
            // button does nothing.
            this.ShutdownChange?.Invoke();
        }

        #endregion

        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hint popup above BtnAI only while the pointer is over the button.
            this.PopupAI.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            this.PopupAI.IsOpen = false;
        }

        /// <summary>
        /// The StdCall marshalling attribute lets an instance of this delegate be passed to native
        /// code as a function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PayCallbackDelegate(int dwTicket, int iOderStatus, int iPayChanel);


        /// <summary>
        /// 通知窗口支付成功
        /// </summary>
        public delegate void PaymentSuccessEventHandler();
        /// <summary>
        /// 限时购买，选择触发金额
        /// </summary>
        public delegate void SelectVipPriceItemEventHandler();
    }
}
