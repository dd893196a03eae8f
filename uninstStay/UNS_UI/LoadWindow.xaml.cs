/*
 * A plain loading window with no logic beyond its generated initialization; CouPonWindow shows and
 * hides it.
 */
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace uninstStay.UNS_UI
{
    /// <summary>
    /// LoadWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class LoadWindow : Window
    {
        public LoadWindow()
        {
            InitializeComponent();
        }
    }
}
