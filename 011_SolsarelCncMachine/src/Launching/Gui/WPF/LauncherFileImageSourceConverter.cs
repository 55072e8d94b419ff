/*
 * Turns a LauncherFile's stored image bytes into a WPF ImageSource for data binding, falling back
 * to a bundled logo when there is no usable file or the bytes cannot be decoded. It converts one
 * way only and is shared through a lazily created static instance.
 */
using System;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF {
    [ValueConversion( sourceType: typeof(LauncherFile), targetType: typeof(ImageSource))]
    public class LauncherFileImageSourceConverter : IValueConverter {
        #region Fields

        private static LauncherFileImageSourceConverter instance_;

        #endregion

        #region Properties

        public static LauncherFileImageSourceConverter Instance {
            get {
                if (instance_ == null) {
                    instance_ = new LauncherFileImageSourceConverter();
                }

                return instance_;
            }
        }

        #endregion

        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only a non-blank Name is checked; null or undecodable BlobBytes throw inside the try
            // and end at the logo fallback.
            if (value is LauncherFile launcherFile && !string.IsNullOrWhiteSpace(launcherFile.Name)) {
                try {
                    var image = new BitmapImage();

                    using (var mem = new MemoryStream( launcherFile.BlobBytes)) {
                        image.BeginInit();
                        // OnLoad makes EndInit decode the whole stream at once, which lets the
                        // memory stream be disposed at the end of the using block while the image
                        // stays usable.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = mem;
                        image.EndInit();
                    }

                    return image;
                }
                catch {
                    // just do nothing, it will revert to the logo
                }
            }

            // Relative pack URI to the logo resource in the Solsarel.Cnc.Gui.Machine.WPF assembly;
            // a new BitmapImage is built on every fallback.
            return new BitmapImage( new Uri("/Solsarel.Cnc.Gui.Machine.WPF;component/Images/jd2oslogo.png", UriKind.Relative));

        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        #endregion
    }
}
