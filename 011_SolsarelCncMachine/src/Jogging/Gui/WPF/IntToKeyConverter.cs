/*
 * Turns an integer key code into display text for WPF bindings. Special values and modifier pairs
 * get fixed labels, and any other positive code is named from the WPF Key enum. Conversion back
 * always yields 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// Converts an integer key code into a display string for the key
    /// </summary>
    public class IntToKeyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int rawVal)
            {
                int keyCode = (int)rawVal;
                // The checks run in order: a negative code means a key is being learned and 0
                // means no key, so both are handled before any value is treated as a key.
                if (keyCode < 0)
                {
                    return "Learning...";
                }
                else if (keyCode == 0)
                {
                    return "Unassigned";
                }
                else if (keyCode == 118 || keyCode == 119)
                {
                    return "Ctrl";
                }
                else if (keyCode == 116 || keyCode == 117)
                {
                    return "Shift";
                }
                else if (keyCode == 120 || keyCode == 121)
                {
                    return "Alt";
                }
                else if (keyCode == 19)
                {
                    return "Page Up";
                }
                else if (keyCode == 20)
                {
                    return "Page Down";
                }
                else
                {
                    // Enum ToString gives the member name, or the number as text when the value
                    // matches no Key member; for example, 5000 becomes "5000".
                    return ((System.Windows.Input.Key)keyCode).ToString();
                }
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Whatever text is passed in, the bound value becomes 0, which Convert then shows as
            // Unassigned.
            return 0;
        }
    }
}
