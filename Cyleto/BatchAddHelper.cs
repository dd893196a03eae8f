/*
 * Adds items to an ObservableCollection a few at a time so the UI stays responsive. The whole
 * source is first copied into a queue. A 10 ms DispatcherTimer then moves up to batchSize items
 * per tick into the collection and runs the optional per-item action just before each add. When
 * the queue is empty, the timer stops and the completion callback runs once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Cyleto
{
    /// <summary>
    /// 分批向 ObservableCollection 添加元素
    /// </summary>
    public static class BatchAddHelper
    {
        public static void AddRangeSmoothly<T>(
            ObservableCollection<T> target,
            IEnumerable<T> source,
            int batchSize = 10,
            Action<T> preAddAction = null,
            Action onCompleted = null)
        {
            if (target == null || source == null)
                return;

            var enumerator = source.GetEnumerator();
            // An empty source calls onCompleted at once and never starts a timer.
            if (!enumerator.MoveNext())
            {
                onCompleted?.Invoke();
                return;
            }

            // Reading the source fully here means later changes to it do not affect what gets
            // added; e.g. 25 items with batchSize 10 arrive as 10, 10 and 5 over three ticks.
            var buffered = new Queue<T>();
            buffered.Enqueue(enumerator.Current);
            while (enumerator.MoveNext())
            {
                buffered.Enqueue(enumerator.Current);
            }

            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(10)
            };

            timer.Tick += (s, e) =>
            {
                for (int i = 0; i < batchSize && buffered.Count > 0; i++)
                {
                    T item = buffered.Dequeue();
                    preAddAction?.Invoke(item); // 可用于 SelectedItem 或动画、初始化
                    target.Add(item);
                }

                // 如果此次添加后已完成，则停止 Timer 并触发回调
                if (buffered.Count == 0)
                {
                    timer.Stop();
                    onCompleted?.Invoke();
                }
            };

            timer.Start();
        }
    }
}
