/*
 * Warning dialog that lists messages. The constructor stores the caller's list in StringsArray. On
 * load the window is centred and the list is shown one message per line in a read-only text box.
 * Hovering the question-mark button shows a help popup, and the title border drags the window.
 */
using resourcelibrary;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
namespace Cyleto.StaticForm
{
    /// <summary>
    /// WarningMessage2Window.xaml 的交互逻辑
    /// </summary>
    public partial class WarningMessage2Window : Window
    {
        public List<string> StringsArray { get; set; }
        public WarningMessage2Window(List<string> strings)
        {
            InitializeComponent();
            this.StringsArray = strings;
            this.Loaded += WarningMessage2Window_Loaded;

        }

        private void WarningMessage2Window_Loaded(object sender, RoutedEventArgs e)
        {
                Win32_WindowHandle.CenterWindowToTarget(this);

            // The list is joined at load, so a list assigned to StringsArray before then is what
            // shows. For example, ["a","b"] becomes "a", CRLF, "b"; an empty list leaves the box
            // empty; a null list makes string.Join throw.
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
