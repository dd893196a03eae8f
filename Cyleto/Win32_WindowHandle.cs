/*
 * Window placement helpers for WPF. CenterWindowToTarget positions a window over the centre of
 * MainWindow.Pub_Initialize and falls back to screen centring. ShowWindow restores a window and
 * pushes it to the foreground through user32 calls. While doing so it temporarily attaches this
 * thread's input to the thread that owns the current foreground window, then detaches.
 */
#nullable enable
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Cyleto;

/// <summary>
/// 帮助类，用于查询指定进程中的 Handle 信息。
/// </summary>
public class Win32_WindowHandle
{
    // 用于 ShowWindow 方法中的命令：恢复窗口
    public const int SW_RESTORE = 9;

    // 查找指定窗口所属进程的句柄
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    // 查找当前应用程序的线程ID
    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();

    // 将当前线程附加到另一个线程（使得在另外个线程能够将指定窗口设置到最前面）
    [DllImport("user32.dll")]
    private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

    // 控制窗口显示：最小化，恢复，最大化，默认位置显示
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    // 将指定窗口显示到最前面，如果发生异常可以尝试和其他可将当前窗口附加到另外线程的方法结合使用（如果另外线程获得了用户最后的焦点）
    [DllImport("user32.dll")]
    private static extern bool BringWindowToTop(IntPtr hWnd);

    // 将指定窗口设置到最前面，如果发生异常可以尝试和其他可将当前窗口附加到另外线程的方法结合使用（如果另外线程获得了用户最后的焦点）
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// 将窗口居中到主窗口，主窗口不可用或最小化时居中于屏幕。
    /// </summary>
    /// <param name="win"></param>
    /// <param name="targetWindowHandle"></param>
    public static void CenterWindowToTarget(Window win, IntPtr targetWindowHandle = default)
    {
        try
        {
            // Manual placement is used only while the main window exists and is not minimized;
            // otherwise the window is centred on the screen.
            if ((MainWindow.Pub_Initialize != null) && (MainWindow.Pub_Initialize.WindowState != WindowState.Minimized))
            {
                // 应用程序(主窗体)中心点
                Double[] mainWindowCenter = new Double[]
                {
                    MainWindow.Pub_Initialize.Top + (MainWindow.Pub_Initialize.Height / 2),
                    MainWindow.Pub_Initialize.Left + (MainWindow.Pub_Initialize.Width / 2)
                };
                // 子窗口中心点(本窗口是子窗口)
                win.WindowStartupLocation = WindowStartupLocation.Manual;
                // Example: a main window at Top 100, Left 200, 600 high and 800 wide has its
                // centre at (400, 600), so a 200 by 300 child gets Top 300, Left 450. ActualHeight
                // and ActualWidth are 0 before layout, which would put the child's corner at that
                // centre.
                win.Top = mainWindowCenter[0] - (win.ActualHeight / 2);
                win.Left = mainWindowCenter[1] - (win.ActualWidth / 2);
            }
            else
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        catch { }
    }

    /// <summary>
    /// 将窗口置顶
    /// </summary>
    /// <param name="window"></param>
    public static void ShowWindow(Window window)
    {
        try
        {
            // The handle is IntPtr.Zero until the window's native source exists, so the window
            // must already have been shown.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Only the thread id is needed, so the process-id output pointer is passed as zero.
            uint foreThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint appThread = GetCurrentThreadId();
            // The ShowWindow(hwnd, SW_RESTORE) call below resolves to the user32 import by its
            // argument types and does not recurse into this method.
            if (foreThread != appThread)
            {
                // Attaching shares input state with the foreground thread, which the restore and
                // foreground calls below rely on; it is skipped when this thread already owns the
                // foreground.
                AttachThreadInput(foreThread, appThread, true);
            }
            // 可以尝试按顺序去调用下面方法将指定窗口设置到前面
            ShowWindow(hwnd, SW_RESTORE);
            BringWindowToTop(hwnd);
            SetForegroundWindow(hwnd);
            if (foreThread != appThread)
            {
                // The detach mirrors the earlier attach under the same condition, so the threads
                // are attached only for the duration of these calls.
                AttachThreadInput(foreThread, appThread, false);
            }
        }
        catch { }
    }
}
