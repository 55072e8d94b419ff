// Stand-in for the ReactiveUI.WPF package: the binding converter from bool to Visibility (true is
// Visible, false Collapsed), and back.
using System;
using System.Windows;

namespace ReactiveUI
{
    public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(bool) && toType == typeof(Visibility))
            {
                return 10;
            }

            if (fromType == typeof(Visibility) && toType == typeof(bool))
            {
                return 10;
            }

            return 0;
        }

        /// <summary>
        /// The conversion hint is ignored in this stub; ReactiveUI reads a BooleanToVisibilityHint
        /// from it to invert the result or use Hidden.
        /// </summary>
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (toType == typeof(Visibility) && from is bool visible)
            {
                result = visible ? Visibility.Visible : Visibility.Collapsed;
                return true;
            }

            if (toType == typeof(bool) && from is Visibility visibility)
            {
                result = visibility == Visibility.Visible;
                return true;
            }

            result = null;
            return false;
        }
    }
}
