/*
 * Builds the list of membership plans, tracks the selected plan and turns a payment request into a
 * QR code image for the view. The constructor fills VipPriceObc with five personal plans, applies
 * the coupon through the Coupon setter, and selects a default plan without asking for a code.
 * QRPayCode runs on a background task. It picks an open id, asks resourceclass for a WeChat or
 * Alipay payment link, saves the encoded link as a JPEG in the temp folder and starts a 4-second
 * timer. Each tick stops the timer and queries the order. On success it stores the user
 * configuration, refreshes the login view on the UI thread and raises PaymentSuccessChange;
 * otherwise it restarts the timer.
 */
using Cyleto.MvvM.Models;
using Cyleto.MvvM.VM;
using Cyleto.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Drawing;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using ThoughtWorks.QRCode.Codec;
using Microsoft.Win32;
using Cyleto.Globals;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Input;
using System.Resources;
using System.Web;
using System.Windows.Media;
using System.Net.NetworkInformation;

namespace Cyleto.MvvM.VM
{
    public class OpenVIPVM : ObservableObject
    {
        /// <summary>
        /// Raised from CheckPaymentStatus after the order is confirmed paid. That runs on the
        /// System.Timers.Timer thread-pool thread, so handlers that touch UI must marshal to the
        /// dispatcher themselves.
        /// </summary>
        public delegate void PaymentSuccessEventHandler();
        public PaymentSuccessEventHandler PaymentSuccessChange;

        /// <summary>
        /// Invoked by the SelectVipPriceItem setter for every non-null assignment. The
        /// constructor's first selection happens before any caller can subscribe, so that selection
        /// raises nothing.
        /// </summary>
        public delegate void SelectVipPriceItemEventHandler();
        public SelectVipPriceItemEventHandler SelectVipPriceItemChange;
        /// <summary>
        /// 轮询计时器
        /// </summary>
        public System.Timers.Timer _timer;

        /// <summary>
        /// Backing field for OpenVipGuid. It is written by each QR request and is the id recorded
        /// as the member after payment.
        /// </summary>
        private string _openVipGuid;

        public int ProductId { get; set; }

        /// <summary>
        /// Both commands can always execute. Their handlers refill the five plan slots and keep the
        /// selected slot position.
        /// </summary>
        public ICommand PersonageCommand { get; set; }
        public ICommand EnterpriseCommand { get; set; }

        /// <summary>
        /// Flat list of every plan. Keys is the slot position 0 to 4 and Codes separates personal
        /// (0) from enterprise (1), so a command can find the plan in the same slot of the other
        /// group.
        /// </summary>
        public ObservableCollection<VipPriceViewModel> VipPriceObc { get; set; } = new ObservableCollection<VipPriceViewModel>();

        /// <summary>
        /// Client whose Wx, ZFB and GetIsPaymentSuccess calls supply the payment link JSON and the
        /// order status used below.
        /// </summary>
        readonly resourcelibrary.resourceclass resourceclass = new resourcelibrary.resourceclass();
        private ObservableCollection<string> _itemsControlSource = new ObservableCollection<string>();
        /// <summary>
        /// The setter raises a change only when a different collection instance is assigned. The
        /// Set...Add methods refill the same instance in place, and the ObservableCollection
        /// notifies the view itself.
        /// </summary>
        public ObservableCollection<string> ItemsControlSource
        {
            get { return _itemsControlSource; }
            set
            {
                if (!Equals(_itemsControlSource, value))
                {
                    _itemsControlSource = value;
                    OnPropertyChanged(nameof(ItemsControlSource));
                }
            }

        }

        /// <summary>
        /// doupon is the coupon amount. Order matters here: the plans must exist before Coupon is
        /// set, because its setter calls CalculateCoupon, which walks VipPriceObc. The final call
        /// then selects a plan with the QR request suppressed.
        /// </summary>
        public OpenVIPVM(double doupon)
        {
            #region RelayCommand 
            SetItemsControAdd();
            // Ids 5001 to 5005 are sent as the product id to the payment service. The arguments
            // are ids, codes, title, actual price, original price, remark and scan message, so
            // this plan costs 38 against 98.
            VipPriceObc.Add(new VipPriceViewModel(5001, 0, "三个月", 38, 98, "每日不到0.5元！", "经济实惠，每日不到0.5元")
            {
                Keys = 0,
                SelectBrush = Application.Current.FindResource("VipBrush5") as System.Windows.Media.LinearGradientBrush
            });
            VipPriceObc.Add(new VipPriceViewModel(5002, 0, "半年", 48, 128, "每日不到0.3元！", "经济实惠，每日不到0.3元")
            {
                Keys = 1,
                SelectBrush = Application.Current.FindResource("VipBrush5") as System.Windows.Media.LinearGradientBrush
            });
            VipPriceObc.Add(new VipPriceViewModel(5003, 0, "一年", 68, 168, "一个月不到5元！", "优惠购买，长期使用")
            {
                Keys = 2,
                SelectBrush = Application.Current.FindResource("VipBrush5") as System.Windows.Media.LinearGradientBrush
            });
            // The lifetime plan (Keys 3) and the package (Keys 4) override the shared brush with
            // their own resources.
            VipPriceObc.Add(new VipPriceViewModel(5004, 0, "永久", 88, 198, "一次购买终身使用！", "超值选择，一购买，终身使用")
            {
                Keys = 3,
                SelectBrush = Application.Current.FindResource("VipBrush3") as System.Windows.Media.LinearGradientBrush
            });
            VipPriceObc.Add(new VipPriceViewModel(5005, 0, "套餐包", 198, 388, "多款软件终身使用！", "超值豪华包，多款软件终身使用")
            {
                Keys = 4,
                SelectBrush = Application.Current.FindResource("VipBrush12") as System.Windows.Media.LinearGradientBrush
            });

            PersonageCommand = new RelayCommand(executePersonageChange, canExecutePersonageChange);
            EnterpriseCommand = new RelayCommand(executeEnterpriseChange, canExecuteEnterpriseChange);
            Coupon = doupon;//优惠金额
            executePersonageChange("Loaded");
            #endregion
        }

        /// <summary>
        /// Clears and refills the six standard benefit lines. The two package variants below do the
        /// same with other lines, so whichever is called last decides what the list shows.
        /// </summary>
        public void SetItemsControAdd()
        {
            ItemsControlSource.Clear();
            ItemsControlSource.Add("无限转换数量");
            ItemsControlSource.Add("无限转换时长");
            ItemsControlSource.Add("移除广告");
            ItemsControlSource.Add("尊贵标识");
            ItemsControlSource.Add("免费升级");
            ItemsControlSource.Add("一对一专属客服");
        }
        public void SetItemsContro5005Add()
        {
            ItemsControlSource.Clear();
            ItemsControlSource.Add("多开软件终身会员");
            ItemsControlSource.Add("音频转换器一年会员");
            ItemsControlSource.Add("PDF转换器一年会员");
            ItemsControlSource.Add("视频转换器一年会员");
            ItemsControlSource.Add("OCR软件一年会员");
            ItemsControlSource.Add("图片转换器一年会员");
        }

        public void SetItemsContro5010Add()
        {
            ItemsControlSource.Clear();
            ItemsControlSource.Add("多开软件终身会员");
            ItemsControlSource.Add("音频转换器终身会员");
            ItemsControlSource.Add("PDF转换器终身会员");
            ItemsControlSource.Add("视频转换器终身会员");
            ItemsControlSource.Add("OCR软件终身会员");
            ItemsControlSource.Add("图片转换器终身会员");
            ItemsControlSource.Add("格式工厂终身会员");
            ItemsControlSource.Add("不限电脑同时登录使用");
            ItemsControlSource.Add("支持特殊视频格式服务");
        }

        public string OpenVipGuid
        {
            get
            {
                return _openVipGuid;
            }
            set
            {
                _openVipGuid = value;
                OnPropertyChanged(nameof(OpenVipGuid));
            }
        }

        private bool canExecuteEnterpriseChange(object arg)
        {
            return true;
        }
        /// <summary>
        /// Loads the five slots from VipPriceObc indexes 5 to 9. It then keeps the same slot by
        /// matching Keys with Codes 1. With nothing selected, it selects index 8 and also puts it
        /// in slot 4. It always requests a new QR code.
        /// </summary>
        private void executeEnterpriseChange(object obj)
        {
            VipPriceItem1 = VipPriceObc[5];
            VipPriceItem2 = VipPriceObc[6];
            VipPriceItem3 = VipPriceObc[7];
            VipPriceItem4 = VipPriceObc[8];
            VipPriceItem5 = VipPriceObc[9];
            if (SelectVipPriceItem != null)
            {
                int keys = SelectVipPriceItem.Keys;
                SelectVipPriceItem = VipPriceObc.Where(w => w.Keys == keys && w.Codes == 1).FirstOrDefault();
            }
            else 
            {
                SelectVipPriceItem = VipPriceItem4 = VipPriceObc[8];
            }
            //重新生成二维码
            QRPayCode();
        }

        private bool canExecutePersonageChange(object arg)
        {
            return true;
        }
        /// <summary>
        /// Fills the slots from indexes 0 to 4. If a plan is selected, the personal plan with the
        /// same Keys replaces it: an enterprise plan at Keys 2 maps to 5003. With no selection,
        /// index 2 (one year, 68) is chosen.
        /// </summary>
        public void executePersonageChange(object obj)
        {
            VipPriceItem1 = VipPriceObc[0];
            VipPriceItem2 = VipPriceObc[1];
            VipPriceItem3 = VipPriceObc[2];
            VipPriceItem4 = VipPriceObc[3];
            VipPriceItem5 = VipPriceObc[4];
            if (SelectVipPriceItem != null)
            {
                int keys = SelectVipPriceItem.Keys;
                SelectVipPriceItem = VipPriceObc.Where(w => w.Keys == keys && w.Codes == 0).FirstOrDefault();
            }
            else
            {
                SelectVipPriceItem = VipPriceObc[2];
            }

            // Only the constructor passes "Loaded", so construction makes no network call. A null
            // command parameter gives null here, which differs from "Loaded", so a QR code is
            // generated.
            if (obj?.ToString() != "Loaded")
            {
                //重新生成二维码
                QRPayCode();
            }
        }

        /// <summary>
        /// The five slots the view binds to, filled in Keys order by the two command handlers.
        /// </summary>
        private VipPriceViewModel _vipPriceItem1;
        public VipPriceViewModel VipPriceItem1
        {
            get { return _vipPriceItem1; }
            set
            {
                _vipPriceItem1 = value;
                OnPropertyChanged(nameof(VipPriceItem1));
            }
        }
        private VipPriceViewModel _vipPriceItem2;
        public VipPriceViewModel VipPriceItem2
        {
            get { return _vipPriceItem2; }
            set
            {
                _vipPriceItem2 = value;
                OnPropertyChanged(nameof(VipPriceItem2));
            }
        }
        private VipPriceViewModel _vipPriceItem3;
        public VipPriceViewModel VipPriceItem3
        {
            get { return _vipPriceItem3; }
            set
            {
                _vipPriceItem3 = value;
                OnPropertyChanged(nameof(VipPriceItem3));
            }
        }
        private VipPriceViewModel _vipPriceItem4;
        public VipPriceViewModel VipPriceItem4
        {
            get { return _vipPriceItem4; }
            set
            {
                _vipPriceItem4 = value;
                OnPropertyChanged(nameof(VipPriceItem4));
            }
        }
        private VipPriceViewModel _vipPriceItem5;
        public VipPriceViewModel VipPriceItem5
        {
            get { return _vipPriceItem5; }
            set
            {
                _vipPriceItem5 = value;
                OnPropertyChanged(nameof(VipPriceItem5));
            }
        }
        private VipPriceViewModel _selectVipPriceItem;
        /// <summary>
        /// Assigning null still raises PropertyChanged but skips SelectVipPriceItemChange.
        /// FirstOrDefault in the command handlers yields null when no plan matches the Keys and
        /// Codes pair.
        /// </summary>
        public VipPriceViewModel SelectVipPriceItem
        {
            get { return _selectVipPriceItem; }
            set
            {
                _selectVipPriceItem = value;
                OnPropertyChanged(nameof(SelectVipPriceItem));
                if (value != null)
                {
                    SelectVipPriceItemChange?.Invoke();
                }
            }
        }
        private double _coupon;
        /// <summary>
        /// Every assignment re-runs CalculateCoupon, so coupon amounts are written into the plans
        /// each time the coupon changes.
        /// </summary>
        public double Coupon
        {
            get { return _coupon; }
            set
            {
                _coupon = value;
                OnPropertyChanged(nameof(Coupon));
                CalculateCoupon();
            }
        }

        /// <summary>
        /// Starts as the loading image. QRPayCode resets it to this before each request and
        /// replaces it with the saved QR file path on success.
        /// </summary>
        private string _payImgPath = "pack://application:,,,/Images/QRCodeLoading.png";
        public string PayImgPath
        {
            get
            {
                return _payImgPath;
            }
            set
            {
                _payImgPath = value;
                OnPropertyChanged(nameof(PayImgPath));
            }
        }

        /// <summary>
        /// Only 5 and 10 are recognized. A coupon of 5 applies to plans priced 68 or more (5003,
        /// 5004, 5005). A coupon of 10 applies to plans priced 88 or more (5004, 5005). Any other
        /// value changes nothing, and plans below the threshold keep whatever amount they already
        /// had.
        /// </summary>
        public void CalculateCoupon()
        {
            if (Coupon == 5)
            {

                foreach (var item in VipPriceObc)
                {
                    if (item.ActualAmount >= 68)
                    {
                        item.CouponAmout = Coupon;
                    }
                }
            }
            else if (Coupon == 10)
            {
                foreach (var item in VipPriceObc)
                {
                    if (item.ActualAmount >= 88)
                    {
                        item.CouponAmout = Coupon;
                    }
                }
            }


        }

        private QrCodePaymentViewModel _qrCodePayment;
        public QrCodePaymentViewModel QrCodePayment
        {
            get
            {
                return _qrCodePayment;
            }
            set
            {
                _qrCodePayment = value;
                OnPropertyChanged(nameof(QrCodePayment));
            }
        }

        /// <summary>
        /// False while a QR request is in flight. The finally block restores it whatever the
        /// outcome, so the view can bind to it to block overlapping requests.
        /// </summary>
        private bool _IsEnabledQRPayCode = true;
        public bool IsEnabledQRPayCode
        {
            get { return _IsEnabledQRPayCode; }
            set
            {
                _IsEnabledQRPayCode = value;
                OnPropertyChanged(nameof(IsEnabledQRPayCode));
            }
        }

        /// <summary>
        /// 支付方式 0.微信 1.支付宝
        /// </summary>
        public int PayMentModel { get; set; }

        /// <summary>
        /// The product id is captured here on the calling thread, but the coupon amount is read
        /// inside the task at run time. A null selection throws on the next line before any task
        /// starts.
        /// </summary>
        public void QRPayCode()
        {
            PayImgPath = "pack://application:,,,/Images/QRCodeLoading.png";
            string tempPath = Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title);

            int productid = SelectVipPriceItem.Ids;

            IsEnabledQRPayCode = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The open id comes from the logged-in user configuration, then from
                    // GetDeviceuser, then from GlobaOpenVipGuid. A device user with an empty
                    // openid is used as it is.
                    string openvipguid = AssemblyInfoHelpBase.UserConfig?.openid;
                    if (openvipguid == null || string.IsNullOrWhiteSpace(openvipguid))
                    {
                        var model = AssemblyInfoHelpBase.GetDeviceuser();
                        if (model != null)
                        {
                            openvipguid = model.openid;
                        }
                        else
                        {
                            openvipguid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        }
                    }
                    OpenVipGuid = openvipguid;
                    string result = string.Empty;
                    string version = AssemblyInfoHelpBase.Version;
                    // OC and by are read from the Node section of the ini file and passed
                    // unchanged to the payment call.
                    string oc = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC", "Node");
                    string by = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("by", "Node");
                    // The coupon is truncated to an int, so 5.0 becomes 5.
                    int couponamout = (int)SelectVipPriceItem?.CouponAmout;
                    // Any payment mode other than 0 or 1 leaves result empty. In that case no code
                    // is made, no message appears, and the button is still re-enabled.
                    if (PayMentModel == 0)//微信
                    {
                        result = resourceclass.Wx(productid, AssemblyInfoHelpBase.Title, AssemblyInfoHelpBase.DeviceCode, "qfwcyleto", oc, by, openvipguid, version, AssemblyInfoHelpBase.Ptype, couponamout);
                    }
                    else if (PayMentModel == 1)//支付宝
                    {
                        result = resourceclass.ZFB(productid, AssemblyInfoHelpBase.Title, AssemblyInfoHelpBase.DeviceCode, "qfwcyleto", oc, by, openvipguid, version, AssemblyInfoHelpBase.Ptype, couponamout);
                    }
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        ResourceModel model = JsonConvert.DeserializeObject<ResourceModel>(result);
                        // Only result "200" with a non-empty url2 produces a code. Other responses
                        // are dropped silently, while invalid JSON lands in the catch block.
                        if (model.result == "200" && !string.IsNullOrWhiteSpace(model.url2))
                        {
                            //生成二维码
                            ThoughtWorks.QRCode.Codec.QRCodeEncoder qrCodeEncoder = new ()
                            {
                                QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,
                                QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M,
                                QRCodeVersion = 0,
                                QRCodeScale = 5
                            };
                            // The link is encoded in byte mode with error correction M, at 5
                            // pixels per module, using the system default ANSI encoding.
                            using System.Drawing.Bitmap bmp = qrCodeEncoder.Encode(model.url2, System.Text.Encoding.Default);
                            tempPath = Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title);
                            Directory.CreateDirectory(tempPath);
                            // Each request gets a new Guid file name, so PayImgPath changes every
                            // time and an earlier image is never overwritten.
                            string tempFilePath = Path.Combine(tempPath, string.Format("{0:N}.jpg", Guid.NewGuid()));
                            bmp.Save(tempFilePath);
                            PayImgPath = tempFilePath;
                            //开启轮询查看支付状态
                            StartPolling(model.orderno);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including network or JSON errors, is logged and reported with a
                    // message box raised from the background task.
                    LogHelpBase.LogException(ex, "error_log");
                    MessageBox.Show("网络异常！");
                }
                finally
                {
                    IsEnabledQRPayCode = true;
                }
            });
        }


        private void PayCallback(int dwTicket, int iOderStatus, int iPayChanel)
        {
            if (iOderStatus > 10 && iOderStatus != 60)
            {
                try
                {
                    IsPaymentSuccess = true;
                    Console.WriteLine("支付成功！");
                    PaymentSuccessChange?.Invoke();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Order number from the last successful QR request. Every timer tick reads it, so a newer
        /// request redirects polling to the new order.
        /// </summary>
        public string Orderno { get; set; }

        /// <summary>
        /// Stopping first keeps a single timer alive, so a new QR request abandons polling for the
        /// previous order. Ticks come every 4000 ms.
        /// </summary>
        private void StartPolling(string orderno)
        {
            Orderno = orderno;
            StopPolling(); // Stop previous timer if exists
            _timer = new System.Timers.Timer(4000);// 设置计时器事件间隔执行时间
            _timer.Elapsed += (sender, e) => _timer_Elapsed(sender, e);           // 设置并启用计时器
            _timer.Start();
        }

        /// <summary>
        /// Stopping at the start of each tick means checks never overlap. CheckPaymentStatus
        /// restarts the timer only when the order is not yet paid.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer?.Stop();
            CheckPaymentStatus(Orderno);
        }
        public bool IsPaymentSuccess { get; set; }
        /// <summary>
        /// A result of 1 means paid. Any other value restarts the timer, so polling continues until
        /// payment or StopPolling.
        /// </summary>
        private void CheckPaymentStatus(object state)
        {
            string orderno = (string)state;
            int result = resourceclass.GetIsPaymentSuccess(orderno);
            if (result == 1)//支付成功
            {
                IsPaymentSuccess = true;
                Console.WriteLine("支付成功！");
                // Stopped before the membership is recorded, so no further tick runs during the
                // slow work below.
                StopPolling();
                try
                {
                    // Treated as logged out when there is no configuration, or when both code and
                    // username are blank. A type "4" configuration is then built from the order's
                    // open id and the device code.
                    if (AssemblyInfoHelpBase.UserConfig == null || (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.code) && string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.username)))//没有登入
                    {
                        if (string.IsNullOrWhiteSpace(OpenVipGuid))
                        {
                            OpenVipGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        }
                        UserConfingModel userConfingModel = new()
                        {
                            username = OpenVipGuid,
                            logintype = "4",
                            openid = OpenVipGuid,
                            code = AssemblyInfoHelpBase.DeviceCode,
                            isreg = 1,
                            expiretime = null
                        };
                        AssemblyInfoHelpBase.UserConfig = userConfingModel;
                        SettingsDefaultHelpBase.IsLogin = true;
                        try
                        {
                            // GetIsVIP supplies the membership expiry. Failures are ignored, so
                            // expiretime stays null.
                            var loginstatemodel = AssemblyInfoHelpBase.GetIsVIP(OpenVipGuid);
                            if (loginstatemodel != null)
                            {
                                userConfingModel.expiretime = loginstatemodel.expiretime;
                                AssemblyInfoHelpBase.UserConfig.expiretime = loginstatemodel.expiretime;
                            }
                        }
                        catch
                        {

                        }
                        SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                        //云登录
                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(userConfingModel)));
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                        // Dispatcher.Invoke is needed because this code runs on the timer thread,
                        // not the UI thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            //界面元素显示
                            MainWindow.Pub_Initialize.SetLoginUIViewItem();
                        });
                    }
                    else//以登入
                    {
                        // By default the stored user's openid is queried. For any login type other
                        // than 2 and 3, the order's OpenVipGuid replaces it and is also saved in
                        // settings.
                        string openid = OpenVipGuid;
                        //指针检查 
                        if (AssemblyInfoHelpBase.UserConfig != null)
                        {
                            openid = AssemblyInfoHelpBase.UserConfig.openid;
                        }
                        if (AssemblyInfoHelpBase.UserConfig.logintype != "2" && AssemblyInfoHelpBase.UserConfig.logintype != "3")//微信或qq登入
                        {
                            SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                            openid = OpenVipGuid;
                        }
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                        try
                        {
                            var loginstatemodel = AssemblyInfoHelpBase.GetIsVIP(openid);
                            if (loginstatemodel != null)
                            {
                                AssemblyInfoHelpBase.UserConfig.expiretime = loginstatemodel.expiretime;
                            }
                        }
                        catch
                        {

                        }

                        SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                        //云登录
                        UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(AssemblyInfoHelpBase.UserConfig)));
                        AssemblyInfoHelpBase.UserConfig.isreg = 1;
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            //界面元素显示
                            MainWindow.Pub_Initialize.SetLoginUIViewItem();
                        });
                    }

                    IsPaymentSuccess = true;
                    Console.WriteLine("支付成功！");
                    PaymentSuccessChange?.Invoke();
                }
                catch (Exception)
                {
                    // If recording fails anywhere above, a fresh type "4" configuration for
                    // OpenVipGuid is stored instead. The success event is still raised.
                    UserConfingModel userConfingModel = new()
                    {
                        username = OpenVipGuid,
                        logintype = "4",
                        openid = OpenVipGuid,
                        code = AssemblyInfoHelpBase.DeviceCode,
                        isreg = 1,
                        expiretime = null
                    };
                    AssemblyInfoHelpBase.UserConfig = userConfingModel;
                    SettingsDefaultHelpBase.IsLogin = true;
                    try
                    {
                        var loginstatemodel = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.UserConfig.openid);
                        if (loginstatemodel != null)
                        {
                            userConfingModel.expiretime = loginstatemodel.expiretime;
                            AssemblyInfoHelpBase.UserConfig.expiretime = loginstatemodel.expiretime;
                        }
                    }
                    catch
                    {

                    }
                    UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(userConfingModel)));
                    SettingsDefaultHelpBase.OpenVipGuid = OpenVipGuid;
                    AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    MainWindow.Pub_Initialize.SetLoginUIViewItem();
                    PaymentSuccessChange?.Invoke();
                }
            }
            else
            {
                // Not paid yet, so wait another 4 seconds. After StopPolling the field is null and
                // this call does nothing.
                _timer?.Start();
            }
        }


        /// <summary>
        /// Safe to call with no timer. Setting the field to null makes any late _timer?.Start() a
        /// no-op.
        /// </summary>
        public void StopPolling()//关闭轮询
        {
            _timer?.Stop();//阻止计时器引发事件
            _timer?.Close();//释放与此计时器关联的所有资源(System.Timers. Timer 对象)
            _timer?.Dispose();//释放System.Timers. Timer但在垃圾回收发生前不会释放托管内存
            _timer = null;
        }
        /// <summary>
        /// Joins a fixed prefix, the local time as yyyyMMddHHmmss (14 digits), and
        /// Random.Next(999). The suffix is therefore 0 to 998 with no padding.
        /// </summary>
        public static string GenerateOutTradeNo()
        {
            Random ran = new();
            return $"{"YOUR_MERCHANT_ID"}{DateTime.Now.ToString("yyyyMMddHHmmss")}{ran.Next(999)}";
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PayCallbackDelegate(int dwTicket, int iOderStatus, int iPayChanel);
        private PayCallbackDelegate m_callback;
    }
}
