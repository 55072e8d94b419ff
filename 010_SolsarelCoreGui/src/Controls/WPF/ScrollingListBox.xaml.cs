/*
 * A list box that scrolls each newly selected item into view, whether the selection was changed by
 * the user or by code.
 */
using System.Windows.Controls;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// https://stackoverflow.com/questions/576271/scrolling-to-selected-item-wpf-c-sharp
    /// </summary>
    public class ScrollingListBox : ListBox
    {
        public ScrollingListBox() =>
            this.SelectionChanged += this.ScrollingListBox_SelectionChanged;

        private void ScrollingListBox_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e) =>
            this.ScrollIntoView(this.SelectedItem);
    }
}
