/*
 * 音频转换（页面1）和视频转音频（页面5）的转换任务：每一行排队等 FfmpegHelpBase.FfmpegSemaphore，
 * 轮到后先用 ExtractAndConvertAudioAiff 把源文件（去掉视频，按行的音量）转成 AiffFilePath 下的 .aiff，
 * 进度 0-50；再用 ExtractAndConvertAudio 按行的设置编码，进度 50-100，结果由 FfmpegHelpBase 的
 * OnSuccessChanged / OnErrorChanged / OnCancelTheTaskChanged 报给页面。
 * FfmpegHelpBase 只在成功和异常时释放信号量（FfmpegSemaphoreRelease，同时 activeTasks--），
 * 错误和取消由这里释放，所以每个任务正好加一次、减一次 activeTasks，释放一次信号量。
 * 第一阶段失败、排队中取消这些 FfmpegHelpBase 不报的结果，通过页面传入的回调报给页面。
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyleto.MvvM.VM._1AudioConversion
{
    public static class FfmpegTaskManager1
    {
        /// <summary>
        /// 一个排队或正在运行的转换
        /// </summary>
        private class JobItem
        {
            public _1AudioConversionItemVM ItemVM;
            public CancellationTokenSource Cts;
            /// <summary>
            /// Task is assigned only after the job is already in _jobs, so Shutdown can meet a job
            /// whose Task is still null and filters those out.
            /// </summary>
            public Task Task;
            /// <summary>
            /// 第二阶段开始后才接收事件的结果，避免同一行旧任务的事件落到新任务上
            /// </summary>
            public volatile bool IsConverting;
            /// <summary>
            /// ExtractAndConvertAudio 的事件结果：true 成功，false 错误，null 取消
            /// </summary>
            public TaskCompletionSource<bool?> Outcome = new TaskCompletionSource<bool?>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// 排队和运行中的任务，键为行的 HashCode
        /// </summary>
        private static readonly ConcurrentDictionary<string, JobItem> _jobs = new ConcurrentDictionary<string, JobItem>();

        /// <summary>
        /// Set only by Shutdown and never cleared, so after Shutdown every Start reports a cancel
        /// at once.
        /// </summary>
        private static volatile bool _isShutdown;

        static FfmpegTaskManager1()
        {
            // 静态事件：记下结果，转换结束后据此决定是否由这里释放信号量
            FfmpegHelpBase.OnSuccessChanged += itemVM => SetOutcome(itemVM, true);
            FfmpegHelpBase.OnErrorChanged += itemVM => SetOutcome(itemVM, false);
            FfmpegHelpBase.OnCancelTheTaskChanged += itemVM => SetOutcome(itemVM, null);
        }

        private static void SetOutcome(_1AudioConversionItemVM itemVM, bool? outcome)
        {
            // An event counts only if the row has a key, a job is stored under it, that job holds
            // this same row object, and the job has reached step 2; an event arriving before this
            // job's step 2 is dropped.
            if (itemVM?.HashCode != null && _jobs.TryGetValue(itemVM.HashCode, out var job) && job.ItemVM == itemVM && job.IsConverting)
            {
                // TrySetResult keeps the first outcome only; any later event for the same job is
                // ignored.
                job.Outcome.TrySetResult(outcome);
            }
        }

        /// <summary>
        /// 把一行加入转换队列。调用前行的 Cts 须已新建；progressChanged 接收第一阶段的进度，
        /// errorChanged / cancelChanged 接收 FfmpegHelpBase 不会报的失败和取消。
        /// </summary>
        public static void Start(_1AudioConversionItemVM itemVM, Action<_1AudioConversionItemVM, double> progressChanged, Action<_1AudioConversionItemVM> errorChanged, Action<_1AudioConversionItemVM> cancelChanged)
        {
            if (_isShutdown)
            {
                cancelChanged?.Invoke(itemVM);
                return;
            }
            // The row's Cts is captured now, so if the row later gets a new Cts this job still
            // listens to the old one.
            var job = new JobItem() { ItemVM = itemVM, Cts = itemVM.Cts };
            // Indexer assignment replaces any earlier job under the same HashCode; that older
            // job's cleanup then leaves this entry alone.
            _jobs[itemVM.HashCode] = job;
            lock (FfmpegHelpBase.lockObj)
            {
                // Counted before queuing, so activeTasks includes rows still waiting for the
                // semaphore.
                FfmpegHelpBase.activeTasks++;  // 增加当前任务数
            }
            // 放到线程池，信号量空闲时 WaitAsync 同步完成，后面的 ffmpeg 调用不能跑在界面线程上
            job.Task = Task.Run(() => RunAsync(job, progressChanged, errorChanged, cancelChanged));
        }

        private static async Task RunAsync(JobItem job, Action<_1AudioConversionItemVM, double> progressChanged, Action<_1AudioConversionItemVM> errorChanged, Action<_1AudioConversionItemVM> cancelChanged)
        {
            var itemVM = job.ItemVM;
            // With no Cts the token is already cancelled, so WaitAsync throws at once and the row
            // is reported as cancelled.
            var token = job.Cts?.Token ?? new CancellationToken(true);
            // 持有信号量且还要由这里释放
            bool isRelease = false;
            string aiffFilePath = null;
            try
            {
                #region 排队
                try
                {
                    await FfmpegHelpBase.FfmpegSemaphore.WaitAsync(token).ConfigureAwait(false);
                    isRelease = true;
                }
                catch (OperationCanceledException)
                {
                    // 排队中取消：没拿到信号量，只减任务数
                    lock (FfmpegHelpBase.lockObj)
                    {
                        FfmpegHelpBase.activeTasks--;
                    }
                    cancelChanged?.Invoke(itemVM);
                    return;
                }
                #endregion

                #region 步骤1：转换aiff类型
                aiffFilePath = AssemblyInfoHelpBase.AiffFilePath;
                if (!Directory.Exists(aiffFilePath))
                {
                    Directory.CreateDirectory(aiffFilePath);
                }
                // The temporary name comes only from the source's base name, for example song.mp3
                // becomes song.aiff in the AIFF folder.
                aiffFilePath = Path.Combine(aiffFilePath, Path.GetFileNameWithoutExtension(itemVM.RealPath) + ".aiff");
                aiffFilePath = FileHelpBase.ReFileName(aiffFilePath);
                // 进度：转换返回前每 300 毫秒加 0.1，最多到 50
                bool IsProgressTask = true;
                // The lambda captures the local flag, so clearing it ends the loop within one 300
                // ms tick; a 6-second step 1 reports about 2.1 (0.1 plus 20 ticks of 0.1) before
                // stopping.
                _ = Task.Run(async () =>
                {
                    double progressIndex = 0.1;
                    while (IsProgressTask && progressIndex <= 50)
                    {
                        progressIndex += 0.1;
                        progressChanged?.Invoke(itemVM, progressIndex);
                        await Task.Delay(300).ConfigureAwait(false);
                    }
                });
                int outCode = FfmpegHelpBase.ExtractAndConvertAudioAiff(itemVM.RealPath, aiffFilePath, itemVM.HashCode, itemVM.OutputFormatItem.Volume);
                IsProgressTask = false;
                // -1 is tested before cancellation, so an exception return is reported as an error
                // even when the row was cancelled.
                if (outCode == -1)
                {
                    // -1 是 ExtractAndConvertAudioAiff 的异常返回，它已调用 FfmpegSemaphoreRelease
                    isRelease = false;
                    errorChanged?.Invoke(itemVM);
                    return;
                }
                // Any other code on a cancelled token counts as a cancel; the semaphore is still
                // held and finally releases it.
                if (token.IsCancellationRequested)
                {
                    cancelChanged?.Invoke(itemVM);
                    return;
                }
                // A non-zero code other than -1 is reported as an error; the semaphore was not
                // handed back, so finally releases it.
                if (outCode != 0)
                {
                    errorChanged?.Invoke(itemVM);
                    return;
                }
                progressChanged?.Invoke(itemVM, 50);
                #endregion

                #region 步骤2：转换成选择的格式
                job.IsConverting = true;
                try
                {
                    FfmpegHelpBase.ExtractAndConvertAudio(itemVM, aiffFilePath);
                }
                catch (Exception ex)
                {
                    // 异常路径里 FfmpegHelpBase 已释放信号量
                    isRelease = false;
                    LogHelpBase.LogException(ex, "error_log");
                    errorChanged?.Invoke(itemVM);
                    return;
                }
                // WaitForExit 返回时 Exited 事件可能还在另一个线程里执行，等它给出结果
                if (job.Outcome.Task.Wait(10000))
                {
                    // 成功时 FfmpegHelpBase 已释放；错误和取消已由事件报给页面，这里只释放
                    if (job.Outcome.Task.Result == true)
                    {
                        isRelease = false;
                    }
                }
                else
                {
                    // With no event within 10 seconds the row is reported as an error, and
                    // isRelease stays true so finally releases the semaphore.
                    errorChanged?.Invoke(itemVM);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors outside the inner handlers, such as creating the AIFF folder, land here;
                // isRelease keeps its value, so the semaphore is released only if it was taken and
                // not already handed back.
                LogHelpBase.LogException(ex, "error_log");
                errorChanged?.Invoke(itemVM);
            }
            finally
            {
                if (isRelease)
                {
                    // Reached with isRelease true on step 1's cancel and non-zero paths, step 2's
                    // error, cancel and timeout paths, and the outer catch after the semaphore was
                    // taken.
                    FfmpegHelpBase.FfmpegSemaphoreRelease(itemVM.HashCode);
                }
                try
                {
                    // Delete failures are swallowed so they can't keep the job from being removed
                    // below.
                    if (aiffFilePath != null && File.Exists(aiffFilePath))
                    {
                        File.Delete(aiffFilePath);
                    }
                }
                catch { }
                // The KeyValuePair form removes the entry only while it still holds this job, so a
                // newer job started for the same row stays registered.
                _jobs.TryRemove(new KeyValuePair<string, JobItem>(itemVM.HashCode, job));
            }
        }

        /// <summary>
        /// 程序退出时调用：取消所有排队和运行中的转换，排队的不再开始，正在编码的 ffmpeg 由
        /// ExtractAndConvertAudio 在下一行输出时结束；最多等 3 秒让它们收尾。
        /// </summary>
        public static void Shutdown()
        {
            // Set before cancelling so any Start called after this line reports a cancel instead
            // of adding a job.
            _isShutdown = true;
            // A snapshot, because finished jobs remove themselves from the dictionary while this
            // loop runs.
            var jobs = _jobs.Values.ToArray();
            foreach (var job in jobs)
            {
                try
                {
                    // Errors from Cancel, such as on a disposed source, are ignored so one row
                    // can't stop the rest from being cancelled.
                    job.Cts?.Cancel();
                }
                catch { }
            }
            try
            {
                // The 3000 ms limit covers all tasks together; tasks still running after it are
                // not waited for, and WaitAll's exceptions are swallowed.
                Task.WaitAll(jobs.Select(w => w.Task).Where(w => w != null).ToArray(), 3000);
            }
            catch { }
        }
    }
}
