/*
 * Carries a string of text with a WPF routed event, so its handlers can read the text from the
 * arguments.
 */
using System.Windows;

namespace uninstStay.UI.Helpers
{
    /// <summary>
    /// 搜索框文本改变事件的参数
    /// </summary>
    public class SearchTextChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The base class receives the routed event; the text is stored once here and is read-only
        /// after that.
        /// </summary>
        public SearchTextChangedEventArgs(RoutedEvent routedEvent, string text) : base(routedEvent)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
