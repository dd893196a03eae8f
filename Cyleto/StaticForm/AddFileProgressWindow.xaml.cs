/*
 * 添加文件时显示的进度窗口：当前文件、百分比和序号；取消通过 OnCancelChanged 通知页面。
 */
using System;
using System.Windows;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// AddFileProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddFileProgressWindow : Window
    {
        public event Action OnCancelChanged;

        /// <summary>
        /// The total shown after the slash in the index text; only SetIndexData sets it, so calling
        /// SetData first shows a total of 0.
        /// </summary>
        private int _total;

        public AddFileProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts a new item by storing the total and resetting the bar to 0.
        /// </summary>
        public void SetIndexData(string title, string path, string status, int total, int index)
        {
            _total = total;
            TbkTitle.Text = title;
            TbkStatus.Text = status;
            SetData(path, 0, index);
        }

        public void SetData(string path, double percent, int index)
        {
            TbkPath.Text = path;
            progressBar.Value = percent;
            // Example: index 3 with a total of 10 shows 3/10.
            TbkIndex.Text = $"{index}/{_total}";
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Disabled so that repeated clicks raise the event only once; the window stays open
            // until whoever handles the event acts on it.
            BtnCancel.IsEnabled = false;
            OnCancelChanged?.Invoke();
        }
    }
}
