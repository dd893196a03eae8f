/*
 * 以管理员身份运行时 Windows 不把资源管理器的拖放交给 WPF：窗口自己接收 WM_DROPFILES，
 * 放行这几条消息，取出拖入的文件路径后触发 DragDrop。
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;

namespace Cyleto
{
    public class WpfDragHelper
    {
        private const int WM_DROPFILES = 0x0233;
        private const int WM_COPYDATA = 0x004A;
        private const int WM_COPYGLOBALDATA = 0x0049;
        private const uint MSGFLT_ALLOW = 1;

        [DllImport("shell32.dll")]
        private static extern void DragAcceptFiles(IntPtr hWnd, bool fAccept);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder lpszFile, int cch);
        [DllImport("shell32.dll")]
        private static extern void DragFinish(IntPtr hDrop);
        [DllImport("user32.dll")]
        private static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint message, uint action, IntPtr pChangeFilterStruct);

        /// <summary>
        /// 拖放的窗口
        /// </summary>
        public HwndSource HwndSource { get; set; }
        /// <summary>
        /// 最近一次拖入的文件路径
        /// </summary>
        public string[] DropFilePaths { get; private set; }

        public event EventHandler DragDrop;

        /// <summary>
        /// HwndSource must be set and its window created first, because the handle is read at once.
        /// The three filter changes let these messages through from lower-integrity senders, and
        /// DragAcceptFiles makes the window receive WM_DROPFILES.
        /// </summary>
        public void AddHook()
        {
            IntPtr hwnd = HwndSource.Handle;
            ChangeWindowMessageFilterEx(hwnd, WM_DROPFILES, MSGFLT_ALLOW, IntPtr.Zero);
            ChangeWindowMessageFilterEx(hwnd, WM_COPYDATA, MSGFLT_ALLOW, IntPtr.Zero);
            ChangeWindowMessageFilterEx(hwnd, WM_COPYGLOBALDATA, MSGFLT_ALLOW, IntPtr.Zero);
            DragAcceptFiles(hwnd, true);
            HwndSource.AddHook(WndProc);
        }

        /// <summary>
        /// Returns at once when HwndSource is null; otherwise it removes the hook and file
        /// acceptance, while the message filters stay as AddHook set them.
        /// </summary>
        public void RemoveHook()
        {
            if (HwndSource == null) return;
            HwndSource.RemoveHook(WndProc);
            DragAcceptFiles(HwndSource.Handle, false);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DROPFILES)
            {
                // Index 0xFFFFFFFF asks DragQueryFile for the number of dropped files rather than
                // for a name.
                uint count = DragQueryFile(wParam, 0xFFFFFFFF, null, 0);
                string[] paths = new string[count];
                for (uint i = 0; i < count; i++)
                {
                    // A null buffer returns the name length without its terminator, so one is
                    // added: a 10-character path gets an 11-character buffer.
                    StringBuilder path = new StringBuilder((int)DragQueryFile(wParam, i, null, 0) + 1);
                    DragQueryFile(wParam, i, path, path.Capacity);
                    paths[i] = path.ToString();
                }
                // DragFinish frees the drop handle, so it must follow every name read;
                // DropFilePaths is set before DragDrop fires so handlers can read it.
                DragFinish(wParam);
                DropFilePaths = paths;
                DragDrop?.Invoke(this, EventArgs.Empty);
                // Other messages leave handled false and pass on to WPF's normal processing.
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
