/*
 * Membership purchase window bound to an OpenVIPVM that is built with the coupon amount passed in.
 * Choosing a plan or a payment method updates ProductId, SelectVipPriceItem or PayMentModel on the
 * view model and asks it for a new QR code. The view model's SelectVipPriceItemChange then calls
 * GetSelectVipPriceItem to recolour the page and rebuild the QrCodePayment figures.
 * PaymentSuccessChange marks the user as registered, updates the main window and closes. On close,
 * polling stops, and a user who is still unregistered and unpaid is offered OpenVIPWindow2;
 * otherwise the main window's mask layer is hidden.
 */
using Cyleto.MvvM.VM;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// OpenVIPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OpenVIPWindow : Window
    {
        OpenVIPVM VM;
        /// <summary>
        /// 获取支付状态 倒计时间
        /// </summary>
        public int RefreshCountdown { get; private set; } = 180;
        /// <summary>
        /// 购买会员窗口
        /// </summary>
        public OpenVIPWindow(double doupon = 0d)
        {
            InitializeComponent();
            VM = new OpenVIPVM(doupon);
            Loaded += OpenVIPWindow_Loaded;

            this.DataContext = VM;//设置数据上下文

            Closed += OpenVIPWindow_Closed;
            // The first payment button is checked before the Checked handlers are attached, so
            // this default does not call QRPayCode from the constructor.
            rabWxPay.IsChecked = true;
            rabWxPay.Checked += rabWxPay_Checked;
            rabZfbPay.Checked += rabZfbPay_Checked;
            VM.PaymentSuccessChange += () =>
            {
                // Dispatched to the UI thread so the config and main-window updates run there,
                // whatever thread raises the event.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    AssemblyInfoHelpBase.UserConfig.isreg = 1;
                    MainWindow.Pub_Initialize.SetLoginUIViewItem();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);

                    // Only logintype "4" also shows the VIP grid on the main window.
                    if (AssemblyInfoHelpBase.UserConfig.logintype == "4")
                        MainWindow.Pub_Initialize.SetGRIDVIPVisibility(Visibility.Visible);

                    this.Close();
                }));
            };
            VM.SelectVipPriceItemChange += () =>
            {
                GetSelectVipPriceItem();
            };
        }
        public void GetSelectVipPriceItem()
        {
            // Runs synchronously on the UI thread and does nothing while no plan is selected.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (VM.SelectVipPriceItem == null)
                    return;
                vipIcon.Fill = VM.SelectVipPriceItem.SelectBrush;
                vipIcon.Stroke = VM.SelectVipPriceItem.SelectBrush;
                itemsControl.Foreground = VM.SelectVipPriceItem.SelectBrush;
                tbkTitle.Foreground = VM.SelectVipPriceItem.SelectBrush;
                tbkScanCodeMsg.Text = VM.SelectVipPriceItem.ScanCodeMsg;
                BubbleBoxPath.Fill = VM.SelectVipPriceItem.SelectBrush;
                // Plans 5005 and 5010 draw the scan message in FontSecondary2Brush; every other
                // plan uses BackgroundBrush.
                if (VM.SelectVipPriceItem.Ids == 5005 || VM.SelectVipPriceItem.Ids == 5010)
                {
                    pathScanCodeMsg.Fill = Application.Current.FindResource("FontSecondary2Brush") as Brush;
                    tbkScanCodeMsg.Foreground = Application.Current.FindResource("FontSecondary2Brush") as Brush;
                }
                else
                {
                    pathScanCodeMsg.Fill = Application.Current.FindResource("BackgroundBrush") as Brush;
                    tbkScanCodeMsg.Foreground = Application.Current.FindResource("BackgroundBrush") as Brush;
                }

                // The amount to pay is ActualAmount minus CouponAmout, so 99 with a coupon of 10
                // gives 89; both original figures are passed along as well.
                VM.QrCodePayment = new QrCodePaymentViewModel(
                    VM.SelectVipPriceItem.Ids,
                    VM.SelectVipPriceItem.ActualAmount - VM.SelectVipPriceItem.CouponAmout,
                    VM.SelectVipPriceItem.ActualAmount,
                    VM.SelectVipPriceItem.CouponAmout
                    );

                // Plans 5010 and 5005 each fill their own item list; any other plan uses the
                // general one.
                if (VM.SelectVipPriceItem?.Ids == 5010)
                    VM.SetItemsContro5010Add();
                else if (VM.SelectVipPriceItem?.Ids == 5005)
                    VM.SetItemsContro5005Add();
                else
                    VM.SetItemsControAdd();
                // A positive coupon shows the coupon grid in place of the plain text; Hidden keeps
                // the layout space of both reserved.
                if (VM.QrCodePayment.CouponAmout > 0)
                {
                    tbkCoupon.Visibility = Visibility.Hidden;
                    gridCoupon.Visibility = Visibility.Visible;
                }
                else
                {
                    tbkCoupon.Visibility = Visibility.Visible;
                    gridCoupon.Visibility = Visibility.Hidden;
                }
            }));
        }
        private void rabZfbPay_Checked(object sender, RoutedEventArgs e)
        {
            // Each payment button sets its own PayMentModel value, 1 here and 0 for rabWxPay, then
            // requests a new QR code.
            VM.PayMentModel = 1;
            VM.QRPayCode();
        }

        private void rabWxPay_Checked(object sender, RoutedEventArgs e)
        {
            VM.PayMentModel = 0;
            VM.QRPayCode();
        }

        private void OpenVIPWindow_Closed(object sender, EventArgs e)
        {
            // StopPolling runs before any follow-up window is opened.
            VM?.StopPolling();
            // A successful payment sets isreg to 1 before Close, so it reaches the branch that
            // only hides the mask.
            if (string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
            {

                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    if (!VM.IsPaymentSuccess)
                    {
                        var win1 = new OpenVIPWindow2(false, 0d, "3002");
                        try
                        {
                            win1.Owner = MainWindow.Pub_Initialize;
                        }
                        catch { }
                        // OpenVIPWindow2 hides the mask when it closes, because this branch does
                        // not hide it.
                        win1.Closed += (s, ee) =>
                        {
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        };
                        win1.Show();
                        win1.Activate();
                    }
                }
                else
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                }
            }
            else
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            }
        }

        private void OpenVIPWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this);
            // Preselects rad3, then applies the selected plan's colours and amounts directly.
            rad3.IsChecked = true;
            GetSelectVipPriceItem();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            {
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Plan buttons carry their VipPriceViewModel as DataContext. ProductId is set before
            // SelectVipPriceItem, so the id is in place when QRPayCode runs.
            if (sender is RadioButton clickedRadioButton)
            {
                VipPriceViewModel selectedItem = clickedRadioButton.DataContext as VipPriceViewModel;
                VM.ProductId = selectedItem.Ids;
                VM.SelectVipPriceItem = clickedRadioButton.DataContext as VipPriceViewModel;
                VM.QRPayCode();
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MyPopup.IsOpen = true;
        }
        /// <summary>
        /// The preview event runs before child elements handle the click, so any click in the
        /// window closes open popups.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MyPopup.IsOpen)
            {
                MyPopup.IsOpen = false; // 鼠标点击时关闭Popup
            }
            if (MyPopupInvoice.IsOpen)
            {
                MyPopupInvoice.IsOpen = false; // 鼠标点击时关闭Popup
            }
        }
        private void tbkAI_MouseEnter(object sender, MouseEventArgs e)
        {
            MyPopup.IsOpen = true;
        }
        private void tbkAI_MouseLeave(object sender, MouseEventArgs e)
        {
            MyPopup.IsOpen = false;
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var win = new TermsOfServiceWindow();
            win.ShowDialog();
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TextBlock_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A confirmed membership closes the window at once. Otherwise the refresh text is
            // disabled and a background task counts down.
            if (AssemblyInfoHelpBase.GetUserVIPAndSetUserData())
            {
                Close();
                return;
            }
            RefreshCountdown = 180;
            TbkRefresh.IsEnabled = false;
            Task.Factory.StartNew(() =>
            {

                // Pre-decrement makes the first shown value 179. The loop ends when the count
                // reaches 0, after 179 one-second sleeps, and the text is then re-enabled.
                while (--RefreshCountdown > 0)
                {
                    // Invoke waits for the UI thread, so each label update finishes before the
                    // sleep starts.
                    TbkRefresh.Dispatcher.Invoke(new Action(() =>
                    {
                        TbkRefresh.Text = $"{RefreshCountdown}秒后重新刷新";
                    }));
                    Thread.Sleep(1000);
                }
                TbkRefresh.Dispatcher.Invoke(new Action(() =>
                {
                    TbkRefresh.IsEnabled = true;
                    TbkRefresh.Text = $"点击刷新";
                }));
            });
        }
    }
}
