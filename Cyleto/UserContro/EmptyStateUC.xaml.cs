/*
 * 列表为空时盖在列表上的提示层，点击“添加文件”通过 OnClickAddFileChanged 通知页面。
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyleto.UserContro
{
    /// <summary>
    /// EmptyStateUC.xaml 的交互逻辑
    /// </summary>
    public partial class EmptyStateUC : UserControl
    {
        /// <summary>
        /// Raised with no arguments each time the add-file button is clicked; the subscribing page
        /// decides what adding a file means.
        /// </summary>
        public event Action OnClickAddFileChanged;

        public EmptyStateUC()
        {
            InitializeComponent();
        }

        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {
            OnClickAddFileChanged?.Invoke();
        }
    }
}
