/*
 * Shows a coupon offer that counts down from five minutes and closes itself when the time runs
 * out. A one-second System.Timers.Timer ticks on a pool thread. Each tick updates the shared
 * timeSpan there, then posts the new text, or the final Close, to the window's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// LedCouponWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LedCouponWindow : Window
    {
        /// <summary>
        /// Raised with the chosen coupon amount, 5 or 10, before the dialog result is set and the
        /// window closes.
        /// </summary>
        public event Action<double> DouponChange;

        public System.Timers.Timer timer { get; set; }
        /// <summary>
        /// Remaining time, changed only on the timer thread; it starts at five minutes, so the
        /// first tick shows 00:04:59.
        /// </summary>
        TimeSpan timeSpan = new TimeSpan(0, 5, 0);

        public LedCouponWindow()
        {
            InitializeComponent();
            this.Loaded += LedCouponWindow_Loaded1;
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += Timer_Elapsed;
        }
        private void LedCouponWindow_Loaded1(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this);
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // At zero the next tick stops and disposes the timer and closes the window on the UI
            // thread instead of counting below zero.
            if (timeSpan.TotalSeconds > 0)
            {
                timeSpan = timeSpan.Subtract(TimeSpan.FromSeconds(1));
                run5.Dispatcher.BeginInvoke(new Action(() =>
                {
                    run5.Text = timeSpan.ToString();
                }));
            }
            else
            {
                timer.Stop();
                timer.Dispose();
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        private void LedCouponWindow_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        private void LedCouponWindow_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnUse1_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, so the amount is
            // reported first.
            DouponChange?.Invoke(5);
            this.DialogResult = true;
        }

        private void btnUse2_Click(object sender, RoutedEventArgs e)
        {
            DouponChange?.Invoke(10);
            this.DialogResult = true;
        }
    }
}
