/*
 * A ListBox that keeps its last item in view. Each collection change that carries new items (adds,
 * replaces, moves) scrolls to the end, while removals and resets, which have no NewItems, leave
 * the scroll position alone.
 */
using System.Collections.Specialized;
using System.Windows.Controls;

namespace ControlUpdateTool
{
    public class BottomScrollingListBox : ListBox
    {
        public BottomScrollingListBox()
        {
            ((INotifyCollectionChanged)Items).CollectionChanged += BottomScrollingListBox_CollectionChanged;
        }

        private void BottomScrollingListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e == null) return;
            if (e.NewItems == null) return;

            if (Items.Count > 0)
                ScrollIntoView(Items[Items.Count - 1]);
        }
    }
}
