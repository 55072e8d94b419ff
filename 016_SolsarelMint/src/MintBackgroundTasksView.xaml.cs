using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Mint
{
    /// <summary>
    /// Interaction logic for MintBackgroundTasksView.xaml
    /// </summary>
    public partial class MintBackgroundTasksView : MintBackgroundTasksViewBase
    {
        public MintBackgroundTasksView()
        {
            this.InitializeComponent();

            // The bindings exist only while the view is active and are disposed on deactivation.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.BackgroundTasks, view => view.itemsTasks.ItemsSource).DisposeWith(disposables);

                // The whole list is hidden when there are no tasks. Hidden keeps the layout space,
                // unlike Collapsed.
                this.OneWayBind(ViewModel, vm => vm.BackgroundTasks.Count, view => view.Visibility,
                    new IntToVisibility()).DisposeWith(disposables);
            });
        }
    }

    /// <summary>
    /// Converts an int into Visibility for ReactiveUI bindings. It is used here for the task count.
    /// </summary>
    public class IntToVisibility : IBindingTypeConverter, Splat.IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Only work with int requests.
            if (fromType == typeof(int) && toType == typeof(Visibility))
            {
                // Set the affinity to preferred.
                return 2;
            }
            // In cases where RxUI gets ambiguos results from multipe converters
            // it will pick the one with the highest affinity value.
            return 0;
        }

        // This handles the actual conversion.
        public bool TryConvert(object? from, Type toType, object? conversionHint, out object? result)
        {
            // NULL is not desired in this converter so default to hidden.
            result = Visibility.Hidden;

            // The value we need to convert from is of type int
            if (from is int integer)
            {
                // Convert to visibility
                if
                (toType == typeof(Visibility))
                {
                    // Any non-zero value, including a negative one, gives Visible.
                    result = integer != 0 ? Visibility.Visible : Visibility.Hidden;
                    return true;
                }
            }
            // Any other input leaves the result Hidden and reports that no conversion took place.
            return false;
        }
    }
}
