/*
 * Runs the WPF application object. The constructor attaches handlers for unhandled exceptions from
 * the UI dispatcher, for unobserved task faults and for the app domain, and then loads the
 * configuration. OnStartup takes a named mutex so that a second instance exits at once; OnExit or
 * a fatal domain exception releases it. Static helpers hold the main window, append exception and
 * message entries to ErrorLog.txt under one lock, make random numbers of a set digit count and
 * start files or addresses through the shell.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace uninstStay
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static Mutex mutex;
        /// <summary>
        /// Every instance must use this same name for the single-instance check in OnStartup to
        /// work.
        /// </summary>
        const string mutexName = "D16DACD5-BF9E-48F5-B6A5-F69FE973CAA0";

        const string APPmutexName = "";

        public static readonly object _logLock = new object();
        public static readonly string _logFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");
        public static MainWindow _mainWindow;
        bool isNewInstance;
        public App()
        {
            try
            {
                DispatcherUnhandledException += App_DispatcherUnhandledException;

                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // The empty catch absorbs any failure here, including from AppConfig.Init; the
                // handlers are attached first, so they stay in place either way.
                AppConfig.Init();
            }
            catch
            {
            }
        }
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogException(e.Exception);
            // Marking the exception handled keeps the application running after a UI-thread
            // exception; the error is only logged.
            e.Handled = true;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogException(e.Exception);
            e.SetObserved();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            LogException(exception);
            if (exception != null)
            {
                LogHelpBase.LogException(exception, "CurrentDomainlog");
            }
            // The process is about to end, so the mutex is released before Environment.Exit stops
            // it with code 1.
            ReleaseMutex();

            Environment.Exit(1);
        }

        /// <summary>
        /// 释放互斥锁的函数
        /// </summary>
        private static void ReleaseMutex()
        {
            try
            {
                if (mutex != null)
                {
                    // An exception here, such as one from a thread that does not own the mutex, is
                    // absorbed by the catch.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                    mutex = null;
                }
            }
            catch (Exception )
            {
                // 如果释放互斥锁时发生异常，可以忽略
            }
        }

        /// <summary>
        /// 检查程序单次启动
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Because initiallyOwned is true, the first instance owns the mutex from here on. A
            // second instance gets isNewInstance false, logs the message and exits with code 0
            // before base.OnStartup runs.
            mutex = new Mutex(true, mutexName, out isNewInstance);

            try
            {
                if (!isNewInstance)
                {
                    LogHelpBase.LogException("程序已经启动！", "logmsg_log");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
            base.OnStartup(e);
        }

        /// <summary>
        /// 检查程序退出
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // 检查是否是当前程序实例
            if (isNewInstance)
            {
                // 释放互斥锁
                try
                {
                }
                finally
                {
                    // Reached only when isNewInstance is true, so a mutex that this process never
                    // owned is not released.
                    ReleaseMutex(); // 确保释放互斥锁
                }
            }
        }

        /// <summary>
        /// Holds one window reference for the whole process; GetMainWindow returns null until this
        /// is called.
        /// </summary>
        public static void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }
        public static MainWindow GetMainWindow()
        {
            return _mainWindow;
        }

        /// <summary>
        /// The text is built outside the lock, so only the file append is serialized, and entries
        /// from different threads in this process are written whole.
        /// </summary>
        public static void LogException(Exception ex)
        {
            try
            {
                StringBuilder logBuilder = new StringBuilder();
                logBuilder.AppendLine("==========================================");
                logBuilder.AppendLine($"时间: {DateTime.Now}");
                logBuilder.AppendLine("消息: " + ex.Message);
                logBuilder.AppendLine("源: " + ex.Source);
                logBuilder.AppendLine("堆栈: " + ex.StackTrace);
                logBuilder.AppendLine($"方法: {ex.TargetSite}");
                logBuilder.AppendLine("==========================================");

                lock (_logLock)
                {
                    System.IO.File.AppendAllText(_logFilePath, logBuilder.ToString());
                }
            }
            catch
            {
                // 忽略日志记录过程中的任何异常
            }
        }
        /// <summary>
        /// 记录普通消息
        /// </summary>
        /// <param name="message"></param>
        public static void LogMessage(string message)
        {
            try
            {
                StringBuilder logBuilder = new StringBuilder();
                logBuilder.AppendLine("==========================================");
                logBuilder.AppendLine($"时间: {DateTime.Now}");
                logBuilder.AppendLine("消息: " + message);
                logBuilder.AppendLine("==========================================");

                lock (_logLock)
                {
                    System.IO.File.AppendAllText(_logFilePath, logBuilder.ToString());
                }
            }
            catch
            {
                // 忽略日志记录过程中的任何异常
            }
        }

        public static int GenerateRandomNumber(int digits)
        {
            // Nine digits is the ceiling, because 10^10 - 1 no longer fits in an int.
            if (digits <= 0 || digits > 9)
            {
                throw new ArgumentOutOfRangeException(nameof(digits), "Digits must be between 1 and 9.");
            }

            Random random = new Random();
            // 不足三位时达不到下限 200，只取该位数的最小值
            int minValue = digits >= 3 ? Math.Max(((int)Math.Pow(10, digits - 1)), 200) : (int)Math.Pow(10, digits - 1);
            int maxValue = (int)Math.Pow(10, digits) - 1;

            return random.Next(minValue, maxValue + 1);
        }

        /// <summary>
        /// 启动 EXE 文件或 URL
        /// </summary>
        /// <param name="exePath">EXE 文件路径或 URL</param>
        /// <param name="args">命令行参数</param>
        /// <returns>是否成功启动</returns>
        public static bool StartExe(string exePath, string args = "")
        {
            // A path goes to the shell when no such file exists and it either has no extension or
            // parses as an absolute URI that is not a file URI; && binds before ||.
            try
            {
                // 检查是否为 URL
                if (!System.IO.File.Exists(exePath) && (!Path.HasExtension(exePath) || Uri.TryCreate(exePath, UriKind.Absolute, out Uri uri) && !uri.IsFile))
                {
                    Process.Start(new ProcessStartInfo(exePath, args) { UseShellExecute = true });

                    return true;
                }

                // 检查是否为本地文件
                if (!File.Exists(exePath))
                {
                    // Reached by a missing path that has an extension and is not a web address, so
                    // nothing starts.
                    return false;
                }

                // The working directory is the executable's own folder, so relative paths it opens
                // resolve next to it.
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = args,
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(exePath)
                };

                Process.Start(processStartInfo);
                return true;
            }
            catch (Exception ex)
            {
                // Launch failures are logged and reported as false instead of being thrown.
                LogException(ex);
                return false;
            }
        }
    }
}
