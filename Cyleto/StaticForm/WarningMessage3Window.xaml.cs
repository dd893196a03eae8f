/*
 * Warning dialog that lists messages, laid out the same as WarningMessage2Window. The list passed
 * in is kept in StringsArray until the window loads. The handler named
 * WarningMessage3Window_Loaded then centres the window and fills the read-only text box. The
 * question-mark button opens its popup only while hovered.
 */
using resourcelibrary;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
namespace Cyleto.StaticForm
{
    /// <summary>
    /// WarningMessage3Window.xaml 的交互逻辑
    /// </summary>
    public partial class WarningMessage3Window : Window
    {
        public List<string> StringsArray { get; set; }
        public WarningMessage3Window(List<string> strings)
        {
            InitializeComponent();
            this.StringsArray = strings;
            this.Loaded += WarningMessage3Window_Loaded;

        }

        private void WarningMessage3Window_Loaded(object sender, RoutedEventArgs e)
        {
                Win32_WindowHandle.CenterWindowToTarget(this);

            // Each entry takes its own line: ["x","y","z"] shows as three lines. An empty list
            // shows nothing, and a null StringsArray makes string.Join throw here.
            this.TbkMsg.Text = string.Join("\r\n",StringsArray);
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 处理鼠标按下事件
            try
            {
                // MouseDown also fires for the right and middle buttons, where DragMove throws;
                // the catch keeps those clicks harmless.
                this.DragMove();
            }
            catch { }
        }

        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            this.PopupAI.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            this.PopupAI.IsOpen = false;
        }
    }
}
