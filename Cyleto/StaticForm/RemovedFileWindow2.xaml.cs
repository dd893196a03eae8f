/*
 * Bare confirmation dialog: once loaded it is passed to Win32_WindowHandle.CenterWindowToTarget,
 * the close button just closes it, and the confirm button sets DialogResult to true so ShowDialog
 * returns true.
 */
using resourcelibrary;

using System.Windows;
namespace Cyleto.StaticForm
{
    /// <summary>
    /// RemovedFileWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class RemovedFileWindow2 : Window
    {
        public RemovedFileWindow2()
        {
            InitializeComponent();
            this.Loaded += RemovedFileWindow2_Loaded;
        }

        private void RemovedFileWindow2_Loaded(object sender, RoutedEventArgs e)
        {
                Win32_WindowHandle.CenterWindowToTarget(this);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult= true;
        }
    }
}
