using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Solsarel.Cnc.Machine.Jogging;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// Read-only converter which converts a <see cref="KeyChord"/> instance and
    /// converts it in to a string
    /// </summary>
	public class KeyChordToStringConverter : IValueConverter
	{
        private readonly IntToKeyConverter keyConverter_ = new IntToKeyConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var chord = value as KeyChord;
			// A null value, a non-KeyChord value and an empty chord all show as an empty string.
			if (chord == null || chord.IsEmpty)
			{
				return string.Empty;
			}
			return string.Join<string>(
				" + ", chord.KeyCodes.Select((keyCode) =>
				{
                    // Key names are joined in chord order, for example 118 and 19 give "Ctrl +
                    // Page Up". A null name becomes an empty entry.
                    var keyString = keyConverter_.Convert(keyCode, typeof(string), null, culture);
                    return keyString?.ToString();
				}));
		}

		/// <summary>
		/// Read-only: any edited text turns into an empty chord.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// We do not allow the setting of keys in the mouse joggit through the GUI
			return KeyChord.Empty;
		}
	}
}
