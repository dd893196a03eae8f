/*
 * Runs a limited-time offer window: on Loaded a 10 ms System.Timers.Timer starts a fifteen-minute
 * countdown, and a random purchaser count is written into the text. Timer ticks arrive off the UI
 * thread and go through the dispatcher to the minute, second and millisecond text blocks.
 * Uninstalling ends the application with exit code 0. Purchasing stops the timer, hides this
 * window and opens the membership window, whose ShutdownChange event closes it and ends the
 * application with exit code 1.
 */
using System;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;
using System.Windows.Threading;

namespace uninstStay.UNS_UI
{
    /// <summary>
    /// CouponWindows.xaml 的交互逻辑
    /// </summary>
    public partial class CouPonWindow : Window
    {
        // 定时器，每10毫秒触发一次
        private System.Timers.Timer timer = new System.Timers.Timer();
        // 剩余时间（秒）
        private long _remainingTimeInSeconds;
        // 毫秒计数器，每100次计为1秒
        private int _millisecondCounter;

        /// <summary>
        /// Created together with this window, and only shown and hidden around the building of the
        /// purchase window.
        /// </summary>
        public LoadWindow _loadWindow = new LoadWindow();

        public CouPonWindow()
        {
            InitializeComponent();
            // 900 seconds starts the display at 15:00.000.
            _remainingTimeInSeconds = 900;
            _millisecondCounter = 0;
            setUI("7天", 8);
            Loaded += CouPonWindow_Loaded;
        }

        public void setUI(string time, int cost)
        {
            txtTime.Text = time;
            // Appends a fixed two-decimal suffix, so cost 8 shows as 8.00.
            txtCost.Text = string.Format("{0}.00", cost);
        }

        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CouPonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 每10毫秒执行一次
            timer.Interval = 10;
            // 绑定定时器触发事件
            timer.Elapsed += Timer_Elapsed;
            // 启动定时器
            timer.Start();
            var number = App.GenerateRandomNumber(5);
            this.txtBuy.Inlines.Clear();
            this.txtBuy.Inlines.Add(new Run("已有 "));
            var run = new Run($"{number}")
            {
                Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#fba265"),
                FontSize = 19.0,
            };
            this.txtBuy.Inlines.Add(run);
            this.txtBuy.Inlines.Add(new Run(" 人购买"));
        }

        private void Button_Uninstall(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown(0);
        }

        private void Button_Purchase(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            // Hidden rather than closed, so this window's instance and its loading window stay
            // alive while the membership window is open.
            this.Hide();
            _loadWindow.Show();
            var openVip = new StaticForm.OpenVIPWindow2(false, 8d);

            // 绑定 ShutdownChange 事件
            openVip.ShutdownChange += () =>
            {
                // 先关闭并清理该窗口
                openVip?.Close();

                // 然后手动触发关闭整个应用
                App.Current?.Shutdown(1);
            };

            // 绑定 Closed 事件：当 OpenVipWindow 关闭时执行
            openVip.Closed += (s, ee) =>
            {
            };
            _loadWindow.Hide();
            openVip.Show();
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // 每次定时器触发（每10毫秒），增加毫秒计数器
            _millisecondCounter++;

            // 每100次减少1秒
            if (_millisecondCounter >= 100)
            {
                _millisecondCounter = 0;  // 重置毫秒计数器
                _remainingTimeInSeconds--;  // 减少1秒
            }

            // 如果倒计时结束，停止定时器并显示最终时间
            if (_remainingTimeInSeconds <= 0 && _millisecondCounter == 0)
            {
                // Reached on the tick that takes the remaining time from 1 to 0; Invoke waits
                // until the final text is written before returning.
                timer.Stop();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tbkmm.Text = "00";
                    Tbkss.Text = "00";
                    Tbkfff.Text = "001"; // 最后的倒计时完成时显示001毫秒
                }));
                return;
            }

            // 计算分钟、秒和毫秒
            int minutes = (int)(_remainingTimeInSeconds / 60);
            // Example: with 899 seconds left and 37 ticks counted, the display reads 14:59.370;
            // the millisecond field counts up from 000 to 990 within each second while the seconds
            // count down.
            int seconds = (int)(_remainingTimeInSeconds % 60);
            int milliseconds = _millisecondCounter * 10;  // 每次定时器触发 10 毫秒，将毫秒显示为实际毫秒数量

            // 更新TextBlock的内容
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Tbkmm.Text = string.Format("{0:D2}", minutes);     // 两位分钟
                Tbkss.Text = string.Format("{0:D2}", seconds);     // 两位秒
                Tbkfff.Text = string.Format("{0:D3}", milliseconds); // 三位毫秒
            }));
        }
    }
}
