/*
 * 只能输入数字（和一个小数点）的文本框；失去焦点时把数值限制在 Minimum 到 Maxnum 之间（Maxnum 大于 Minimum 时）。
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyleto.UI.Converters
{
    /// <summary>
    /// Checks the text as it would be after the keystroke replaces the selection: "1.2" with "2"
    /// selected, plus a typed ".", gives "1..", which fails IsNumber, so the key is dropped.
    /// </summary>
    public class NumberTextBox : TextBox
    {
        public int Minimum { get; set; }
        public int Maxnum { get; set; }

        public NumberTextBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            DataObject.AddPastingHandler(this, OnPasting);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Checks the text as it would be after the keystroke replaces the selection: "1.2"
            // with "2" selected, plus a typed ".", gives "1..", which fails IsNumber, so the key
            // is dropped.
            string text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text);
            e.Handled = !IsNumber(text);
            base.OnPreviewTextInput(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Clamps only when Maxnum exceeds Minimum; with 1 and 10, "15" becomes "10" and "0"
            // becomes "1".
            if (Maxnum > Minimum && double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
            {
                if (value < Minimum) Text = Minimum.ToString();
                else if (value > Maxnum) Text = Maxnum.ToString();
            }
            base.OnLostFocus(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // The pasted string is checked on its own, not merged with the text already in the
            // box.
            if (!(e.DataObject.GetData(typeof(string)) is string text) || !IsNumber(text))
            {
                e.CancelCommand();
            }
        }

        private static bool IsNumber(string text)
        {
            // Accepts digits and the current culture's decimal separator only; signs, exponents,
            // spaces and empty text all fail.
            return double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out _);
        }
    }
}
