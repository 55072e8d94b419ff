using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Solsarel.Mint.Workspaces.Status
{
    /// <summary>
    /// Shows an element while its bound value is present: a value gives Visible, null gives
    /// Collapsed.
    /// </summary>
    public class NotNullVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
