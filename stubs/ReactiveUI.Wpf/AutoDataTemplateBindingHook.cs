// Stand-in for the ReactiveUI.WPF package: when a binding fills an ItemsControl's ItemsSource and
// the control has no item template, display member or template selector, each item is shown in
// a ViewModelViewHost, i.e. by the view registered for the item's view model.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ReactiveUI
{
    public class AutoDataTemplateBindingHook : IPropertyBindingHook
    {
        public static Lazy<DataTemplate> DefaultItemTemplate { get; } = new Lazy<DataTemplate>(() =>
        {
            var host = new FrameworkElementFactory(typeof(ViewModelViewHost));
            host.SetBinding(ViewModelViewHost.ViewModelProperty, new Binding { Mode = BindingMode.OneWay });
            host.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
            host.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            host.SetValue(Control.IsTabStopProperty, false);
            var template = new DataTemplate { VisualTree = host };
            template.Seal();
            return template;
        });

        public bool ExecuteHook(object source, object target,
                                Func<IObservedChange<object, object>[]> getCurrentViewModelProperties,
                                Func<IObservedChange<object, object>[]> getCurrentViewProperties,
                                BindingDirection direction)
        {
            var viewProperties = getCurrentViewProperties?.Invoke();
            var lastViewProperty = viewProperties?.LastOrDefault();

            if (lastViewProperty?.Sender is not ItemsControl itemsControl)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            {
                return true;
            }

            if (lastViewProperty.GetPropertyName() != nameof(ItemsControl.ItemsSource))
            {
                return true;
            }

            if (itemsControl.ItemTemplate != null || itemsControl.ItemTemplateSelector != null)
            {
                return true;
            }

            itemsControl.ItemTemplate = DefaultItemTemplate.Value;
            return true;
        }
    }
}
