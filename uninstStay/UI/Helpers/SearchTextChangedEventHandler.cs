using System.Windows;
using System.Windows.Controls;

namespace uninstStay.UI.Helpers
{
    /// <summary>
    /// Represents the method that will handle text changed events.
    /// </summary>
    /// <param name="sender">
    /// The source of the event.
    /// </param>
    /// <param name="e">
    /// A <see cref="SearchTextChangedEventArgs"/> that contains the event data.
    /// </param>
    public delegate void SearchTextChangedEventHandler(object sender, SearchTextChangedEventArgs e);
}
