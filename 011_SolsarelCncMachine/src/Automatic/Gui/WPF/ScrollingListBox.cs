/*
 * Scrolls the newly selected item into view on every selection change, so the current selection
 * stays visible.
 */
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF;

public class ScrollingListBox : ListBox
{
    public ScrollingListBox()
    {
        SelectionChanged += ScrollingListBox_SelectionChanged;
    }

    private void ScrollingListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ScrollIntoView(SelectedItem);
    }
}
