/*
 * Runs the application lifecycle around one shared named mutex. OnStartup tries to take the mutex.
 * A copy that did not create it sends an "Activate" line over a named pipe to the running copy and
 * exits. The first copy creates the shared cancellation source and holds the mutex until OnExit
 * cancels work, runs the cleanup helpers and releases it. Unhandled UI-thread exceptions are
 * logged and marked handled so the app keeps running. Exceptions on other threads are logged, the
 * mutex is released and the process ends.
 */
using Cyleto.MvvM.VM._1AudioConversion;
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Cyleto
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static System.Threading.Mutex mutex;
        public readonly static string PipeName = @"Local\CyletoNormal";

        /// <summary>
        /// Every copy opens this same fixed name, which is how a later copy finds the mutex held by
        /// the first one.
        /// </summary>
        private const string mutexName = "B535C188-B1D3-4A99-926C-1DFCB19531A4";

        /// <summary>
        /// Set by the Mutex constructor in OnStartup; it is true only in the process that created
        /// the mutex.
        /// </summary>
        public static bool isNewInstance;
        public static CancellationTokenSource _cancellationTokenSource;
        public App()
        {
            // 订阅 UI 线程的全局未处理异常事件
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            //订阅未处理异常事件
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // 记录日志
            if (e.ExceptionObject is Exception ex)
            {
                // Only Exception objects are logged, but the mutex release and exit code 1 happen
                // either way.
                LogHelpBase.LogException(ex, "CurrentDomainlog");
            }
            // 释放互斥锁
            ReleaseMutex();

            // 直接强制退出
            Environment.Exit(1);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogHelpBase.LogException(e.Exception, "App_Dispatcherlog");
            // Marking the exception handled stops WPF from shutting the app down, and the mask
            // layer is then hidden so the window can be used again.
            e.Handled = true;
            try
            {
                // 仍在 UI 线程，直接访问控件没问题
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Cyleto.MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                });
            }
            catch
            {

            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // 订阅进程退出事件
            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

            // Passing true asks for initial ownership, and isNewInstance reports whether this call
            // created the mutex.
            mutex = new Mutex(true, mutexName, out isNewInstance);
            try
            {
                if (!isNewInstance)
                {
                    // ========== 激活已有实例 ==========
                    try
                    {
                        bool signalSent = false;
                        int maxRetries = 3;
                        int retryBaseDelayMs = 250;

                        // There are up to three tries, and each waits up to 250 ms to connect. A
                        // timeout sleeps another 250 ms, so a busy first copy gets about 1.5 s in
                        // all.
                        for (int i = 0; i < maxRetries; i++)
                        {
                            using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                            {
                                try
                                {
                                    client.Connect(retryBaseDelayMs);
                                    using (var writer = new StreamWriter(client))
                                    {
                                        writer.WriteLine("Activate");
                                        // Flushing pushes the line out of the StreamWriter buffer
                                        // before the pipe is disposed.
                                        writer.Flush();
                                        signalSent = true;
                                    }
                                }
                                catch (TimeoutException)
                                {
                                    Thread.Sleep(retryBaseDelayMs);
                                }
                                catch (IOException)
                                {
                                    // An IOException ends the retries at once instead of waiting
                                    // out the other tries.
                                    signalSent = false;
                                    break; // 管道损坏，不重试
                                }
                                catch (UnauthorizedAccessException ue)
                                {
                                    LogHelpBase.LogException(ue, "error_log");
                                    MessageBox.Show("启动失败，请使用管理员身份尝试", "拒绝访问提示", MessageBoxButton.OK, MessageBoxImage.Error);
                                    Environment.Exit(0);
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    signalSent = false;
                                    // 写入日志
                                    LogHelpBase.LogException(ex, "error_log");
                                    break;
                                }

                                if (signalSent)
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelpBase.LogException(ex, "error_log");
						// 忽略激活失败
					}
                    finally
                    {
                        // This finally runs whether or not the signal got through, so a later copy
                        // always exits here and never opens a window.
                        Environment.Exit(0);
                    }
                    return;
                }
                // Only the first copy reaches this point, so the shared cancellation source exists
                // only there.
                _cancellationTokenSource = new CancellationTokenSource();
            }
            catch (Exception)
            {
                throw;
            }

            base.OnStartup(e);
        }

        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Cancelling the shared token comes before the other shutdown calls, and
                // LogHelpBase is shut down last so it stays available while the earlier steps run.
                if (isNewInstance) // 只释放自己创建的互斥量
                {
                    _cancellationTokenSource?.Cancel();

                    AssemblyInfoHelpBase.DeleteFolderPath();

                    FfmpegTaskManager1.Shutdown();

                    LogHelpBase.Shutdown();
                }
            }
            catch
            {

            }
            finally
            {
                // The mutex is released even when a cleanup step throws, and base.OnExit still
                // runs afterwards.
                ReleaseMutex();
                base.OnExit(e);
            }
        }

        private static void ReleaseMutex()
        {
            try
            {
                if (mutex != null)
                {
                    // ReleaseMutex throws when the calling thread does not own the mutex; the
                    // empty catch then swallows it, and Dispose and the null assignment are
                    // skipped.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                    mutex = null; // 防止重复释放
                }
            }
            catch (Exception) { }
        }
    }
}
