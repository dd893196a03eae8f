/*
 * Builds a message window: the constructor picks an icon from the message type, fills the header
 * and body text, and shows a help button only for warnings and errors, whose hover opens and
 * closes a popup. Centering waits for Loaded, the borderless frame is dragged by its border, and
 * any button wired to Button_Click closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Path = System.IO.Path;

namespace Cyleto.StaticForm
{
    public partial class WarningMessageWindow : Window
    {
        public WarningMessageWindow(WarningMessageType warningMessageType = WarningMessageType.Prompt,
            string title = "提示",
            string messageTitle = "信息提示",
            string messageText = "")
        {
            InitializeComponent();
            Title = title;

            // The default branch gives any value outside the four defined members, such as an
            // integer cast to the enum, the prompt icon.
            switch (warningMessageType)
            {
                case WarningMessageType.Prompt:
                    imageIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Component/Images/Normaul/prompt.png"));
                    break;
                case WarningMessageType.Warning:
                    imageIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Component/Images/Normaul/warning.png"));
                    break;
                case WarningMessageType.Success:
                    imageIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Component/Images/Normaul/successful.png"));
                    break;
                case WarningMessageType.Error:
                    imageIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Component/Images/Normaul/error.png"));
                    break;
                default:
                    imageIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Component/Images/Normaul/prompt.png"));
                    break;
            }

            // The help button and its popup appear only for Warning and Error; for Prompt and
            // Success the button is collapsed, so it takes no layout space.
            btnAI.Visibility = (warningMessageType == WarningMessageType.Warning || warningMessageType == WarningMessageType.Error)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The title argument fills both the window caption and the header text block, while
            // messageTitle and messageText go into the two runs of the body.
            tbkMessageTitle.Text = title;
            RunMessageTitle.Text = messageTitle;
            RunMessageText.Text = messageText;

            Loaded += WarningMessageWindow_Loaded;
        }

        private void WarningMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this, 0);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left mouse button is not down,
            // for example on a right click, so the exception is swallowed.
            try
            {
                DragMove();
            }
            catch { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            MyPopup.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            MyPopup.IsOpen = false;
        }
    }
}
