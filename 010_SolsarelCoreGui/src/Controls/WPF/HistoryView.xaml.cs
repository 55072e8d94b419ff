/*
 * A list view over an IHistoryVm. On activation it binds Entries and Title one-way and
 * SelectedEntry two-way to the list selection, and disposes those bindings on deactivation. The
 * clear-all button runs the view model's ClearAll command. The copy command is enabled only while
 * the selected entry implements IClipboardTextProvider, and copies that entry's text. A
 * right-click first selects and focuses the item under the pointer, so SelectedEntry and the copy
 * command refer to the clicked entry.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using ReactiveUI;
using Splat;

using static ReactiveUI.PropertyBindingMixins;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Closes ReactiveUserControl over IHistoryVm so HistoryView has a non-generic base class.
    /// </summary>
    public class HistoryViewBase : ReactiveUserControl<IHistoryVm>
    {

    }

    /// <summary>
    /// Interaction logic for HistoryView.xaml
    /// </summary>
    public partial class HistoryView : HistoryViewBase
    {
        public HistoryView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(this.ViewModel, vm => vm.Entries, v => v.lstHistory.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm!.Title, v => v.grpHistory.Header)
                    .DisposeWith(disposables);

                // Two-way, so clicking an item updates SelectedEntry, which both copy handlers
                // read.
                this.Bind(this.ViewModel, vm => vm!.SelectedEntry, v => v.lstHistory.SelectedItem)
                    .DisposeWith(disposables);
            });
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel is not IHistoryVm vm)
            {
                return;
            }

            // A ReactiveCommand runs only when its Execute observable is subscribed, hence the
            // empty Subscribe.
            vm.ClearAll.Execute().Subscribe();
        }

        private void CopyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the event handled stops the query from bubbling to outer command bindings.
            e.CanExecute = ViewModel?.SelectedEntry is IClipboardTextProvider;
            e.Handled = true;
        }

        private void CopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewModel?.SelectedEntry is IClipboardTextProvider clipboardProvider)
            {
                System.Windows.Clipboard.SetText(clipboardProvider.ClipboardText);
            }
            e.Handled = true;
        }
        
        private void lstHistory_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is usually an element inside the item template, so the handler walks
            // up to the containing ListViewItem. A click on empty list space finds none and
            // changes nothing.
            var listViewItem = FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
            if (listViewItem == null)
            {
                return;
            }

            listViewItem.IsSelected = true;
            listViewItem.Focus();
        }

        /// <summary>
        /// Tests the start element itself first, then each visual parent in turn. Returns the first
        /// match, or null at the tree root or on null input.
        /// </summary>
        private static T? FindVisualParent<T>(DependencyObject? child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T parent)
                {
                    return parent;
                }

                child = VisualTreeHelper.GetParent(child);
            }

            return null;
        }
    }


}
