/*
 * Asks the user what to do when no save folder is set. It shows the Note of the first
 * SaveFilePathArray entry as the path and reports the choice through OnSaveFileChanged or
 * OnCancelChanged before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyleto.StaticForm
{
    /// <summary>
    /// NoFileSavePathWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoFileSavePathWindow : Window
    {
        public event Action OnSaveFileChanged;
        public event Action OnCancelChanged;

        public NoFileSavePathWindow()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this);
            // Needs SaveFilePathArray to hold at least one entry when the window loads.
            this.runPath.Text = AssemblyInfoHelpBase.SaveFilePathArray[0].Note;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelChanged?.Invoke();
            Close();
        }

        private void BtnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            OnSaveFileChanged?.Invoke();
            Close();
        }
    }
}
