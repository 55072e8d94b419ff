/*
 * Converts a string to a WPF Visibility, so an element appears only when the string has visible
 * content.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Solsarel.Cnc.Machine.Pose.Gui.WPF;


[ValueConversion(typeof(string), typeof(Visibility))]
public class NcCodeVisibilityConverter : IValueConverter
{

    private static NcCodeVisibilityConverter instance_;

    /// <summary>
    /// Creates the shared instance on first read and returns that same instance afterwards.
    /// </summary>
    public static NcCodeVisibilityConverter Instance
    {
        get
        {
            if (instance_ == null)
            {
                instance_ = new NcCodeVisibilityConverter();
            }

            return instance_;
        }
    }


    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // For example, "G54" gives Visible, while null, "  " or a non-string such as 42 gives
        // Collapsed.
        if (value is string stringValue && !string.IsNullOrWhiteSpace(stringValue))
        {
            return Visibility.Visible;
        }

        return Visibility.Collapsed;
    }

    /// <summary>
    /// Conversion works one way only, so a two-way binding through this converter throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
