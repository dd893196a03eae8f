// 替身：GeckoFX 浏览器（包源不提供；一个完整的浏览器引擎，不重建）。
// 只让 WeChatScanCodeUC 的代码运行：没有页面引擎，Navigate 记下地址并报告文档完成，Document 为空。
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Gecko
{
    public static class Xpcom
    {
        public static string XulRunnerPath { get; private set; }

        public static void Initialize(string xulrunnerPath)
        {
            XulRunnerPath = xulrunnerPath;
        }
    }

    public class GeckoWebBrowser : Control
    {
        public event EventHandler<Events.GeckoDocumentCompletedEventArgs> DocumentCompleted;

        /// <summary>没有页面引擎，永远为空</summary>
        public GeckoDocument Document { get; private set; }

        /// <summary>
        /// Unlike GeckoFX, which loads the page and raises DocumentCompleted later, this stub loads
        /// nothing and raises the event at once, inside Navigate, on the caller's thread.
        /// </summary>
        public void Navigate(string url)
        {
            DocumentCompleted?.Invoke(this, new Events.GeckoDocumentCompletedEventArgs(new Uri(url)));
        }
    }

    public class GeckoDocument
    {
        public GeckoElementCollection Images { get; } = new GeckoElementCollection();

        public IEnumerable<GeckoHtmlElement> GetElementsByTagName(string tagName)
        {
            return new List<GeckoHtmlElement>();
        }
    }

    public class GeckoElementCollection
    {
        private readonly List<GeckoHtmlElement> items = new List<GeckoHtmlElement>();
        public int Length => items.Count;
        public GeckoHtmlElement this[int index] => items[index];
    }

    public class GeckoHtmlElement
    {
        public string OuterHtml { get; set; } = "";
        public GeckoStyle Style { get; } = new GeckoStyle();
    }

    public class GeckoStyle
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void SetPropertyValue(string name, string value)
        {
            values[name] = value;
        }
    }
}

namespace Gecko.Events
{
    public class GeckoDocumentCompletedEventArgs : EventArgs
    {
        public GeckoDocumentCompletedEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }
}
