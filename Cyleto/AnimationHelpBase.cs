/*
 * Shows a status text for a while and then hides it. The TextBlock is made visible and its opacity
 * fades from 0 to 1 over 300 ms. A one-shot DispatcherTimer then waits the given number of
 * seconds, fades the opacity back to 0 and collapses the TextBlock when that fade ends. The timer
 * ticks on the dispatcher of the calling thread, so the caller must be on the thread that owns the
 * TextBlock. A newer call on the same TextBlock stops the older call's pending timer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Cyleto
{
    public class AnimationHelpBase
    {
        // 每个 TextBlock 当前待触发的隐藏定时器
        private static readonly ConditionalWeakTable<System.Windows.Controls.TextBlock, DispatcherTimer> _hideTimers = new ConditionalWeakTable<System.Windows.Controls.TextBlock, DispatcherTimer>();

        /// <summary>
        /// 动态展示一个 TextBlock，展示后自动隐藏（带淡入淡出动画）
        /// </summary>
        /// <param name="textBlock">目标 TextBlock 控件</param>
        /// <param name="secondsVisible">展示时长（秒），默认 3 秒</param>
        public static void ShowAutoHideTextBlock(System.Windows.Controls.TextBlock textBlock, double secondsVisible = 3)
        {
            if (textBlock == null)
                return;

            textBlock.Visibility = Visibility.Visible;

            // 淡入动画
            var fadeIn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300)));
            // The fade always starts at 0, so calling this while the text is already shown makes
            // it fade in again from transparent.
            textBlock.BeginAnimation(UIElement.OpacityProperty, fadeIn);
            // 定时器：展示指定时长后隐藏
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(secondsVisible);
            timer.Tick += (s, e) =>
            {
                // Stopping the timer first makes it fire only once; without this the fade-out
                // would repeat every interval.
                timer.Stop();

                // 淡出动画
                var fadeOut = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(300)));
                fadeOut.Completed += (s2, e2) =>
                {
                    // Collapsing only after the fade lets the fade-out be seen, and a collapsed
                    // element takes no layout space.
                    textBlock.Visibility = Visibility.Collapsed;
                };

                textBlock.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            };

            // 停止同一 TextBlock 上一次调用留下的定时器，避免它提前隐藏新显示的文字
            if (_hideTimers.TryGetValue(textBlock, out DispatcherTimer oldTimer))
                oldTimer.Stop();
            _hideTimers.AddOrUpdate(textBlock, timer);
            timer.Start();
        }
    }
}
