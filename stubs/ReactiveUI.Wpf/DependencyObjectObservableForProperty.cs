// Stand-in for the ReactiveUI.WPF package: change notification for the dependency properties of
// WPF objects (WhenAnyValue, Bind and OneWayBind on a view's controls), through
// DependencyPropertyDescriptor.
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Splat;

namespace ReactiveUI
{
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty, IEnableLogger
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            if (!typeof(DependencyObject).IsAssignableFrom(type))
            {
                return 0;
            }

            return GetDependencyProperty(type, propertyName) != null ? 4 : 0;
        }

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
            object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            if (sender == null) { throw new ArgumentNullException(nameof(sender)); }

            var type = sender.GetType();
            var property = GetDependencyProperty(type, propertyName)
                           ?? throw new ArgumentException($"{propertyName} is not a dependency property of {type}.", nameof(propertyName));
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, type);
            if (descriptor == null)
            {
                if (!suppressWarnings)
                {
                    this.Log().Error($"Couldn't find dependency property {propertyName} on {type.FullName}");
                }

                return Observable.Never<IObservedChange<object, object>>();
            }

            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        private static DependencyProperty GetDependencyProperty(Type type, string propertyName)
        {
            var field = type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as DependencyProperty;
        }
    }
}
