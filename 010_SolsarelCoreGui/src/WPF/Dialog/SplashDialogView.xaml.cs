/*
 * Shows the start-up splash window for the SplashDialogVm handed to the constructor. Once
 * activated, it loads the file named by SplashImagePath into the image element and mirrors the
 * view model's status and build version texts. The view model is kept in a dependency property,
 * and both the typed and the IViewFor accessors read and write it there.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ReactiveUI;

namespace Solsarel.Core.Gui.WPF.Dialog
{
    /// <summary>
    /// The splash window shown while the application starts: the splash image, the last status
    /// of the start's tasks and the build version.
    /// </summary>
    public partial class SplashDialogView : Window, IViewFor<SplashDialogVm>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(SplashDialogVm), typeof(SplashDialogView), new PropertyMetadata(null));

        public SplashDialogView(SplashDialogVm viewModel)
        {
            // Set before InitializeComponent, so the bindings find the view model already in place
            // when the window activates.
            ViewModel = viewModel;
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Loads the image again each time SplashImagePath changes; a null result leaves
                // the image element empty.
                this.WhenAnyValue(x => x.ViewModel.SplashImagePath)
                    .Select(LoadImage)
                    .BindTo(this, view => view.imgSplash.Source)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CurrentStatus, view => view.txtStatus.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BuildVersion, view => view.txtBuildVersion.Text)
                    .DisposeWith(disposables);
            });
        }

        public SplashDialogVm ViewModel
        {
            get => (SplashDialogVm)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type makes this cast throw InvalidCastException.
            set => ViewModel = (SplashDialogVm)value;
        }

        /// <summary>
        /// A relative path is taken from the application's folder; a path with no file there
        /// shows no image.
        /// </summary>
        private static ImageSource LoadImage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // A rooted path such as C:\img\splash.png is used as it stands; splash.png becomes
            // AppContext.BaseDirectory joined with splash.png.
            var fullPath = Path.IsPathRooted(path) ? path : Path.Combine(AppContext.BaseDirectory, path);
            if (!File.Exists(fullPath))
            {
                return null;
            }

            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file into memory at EndInit, so the bitmap keeps no open
            // handle on the file.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(fullPath, UriKind.Absolute);
            image.EndInit();
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // built it.
            image.Freeze();
            return image;
        }
    }
}
