/*
 * Hosts the main screen around a MainWindowVm using ReactiveUI. While the window is active it
 * binds the title and the child view models into the hosted controls, and the bindings are
 * released when it deactivates. Key and focus events are routed to the view model, and every focus
 * change tells the view model whether keyboard input is locked for machine keys. After the window
 * handle exists, the WPF icon is converted into a native icon and set as the window class icon;
 * that handle is destroyed on close. A thumb drag resizes the NC program flyout within its width
 * limits.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Solsarel.Core.Gui;
using Solsarel.Cnc.Machine.Jogging.Gui.WPF;
using System.Drawing;
using System.Runtime.InteropServices;
using WinInput = System.Windows.Input;

namespace Solsarel.Mint {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IViewFor<MainWindowVm> {
        /// <summary>
        /// Dependency property backing ViewModel, with null as its default.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          name: nameof(ViewModel),
          propertyType: typeof(MainWindowVm),
          ownerType: typeof(MainWindow),
          typeMetadata: new PropertyMetadata(null));

        public MainWindowVm ViewModel {
            get => GetValue(ViewModelProperty) as MainWindowVm;
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Non-generic ReactiveUI access; assigning anything that is not a MainWindowVm stores
        /// null.
        /// </summary>
        object IViewFor.ViewModel {
            get => ViewModel;
            set => ViewModel = value as MainWindowVm;
        }

        /// <summary>
        /// On 32-bit Windows, user32 exports no SetClassLongPtrW, so SetClassLongPtr checks the
        /// pointer size. In a 64-bit process it calls the Ptr entry point; in a 32-bit process it
        /// calls SetClassLongW, where a pointer fits in an int.
        /// </summary>
        private static class NativeMethods {
            /// <summary>
            /// Win32 class-long indexes for the large and the small class icon.
            /// </summary>
            public const int GCLP_HICON = -14;
            public const int GCLP_HICONSM = -34;

            [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetClassLongPtrW")]
            private static extern IntPtr SetClassLongPtr64(IntPtr hwnd, int index, IntPtr value);

            [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetClassLongW")]
            private static extern int SetClassLong32(IntPtr hwnd, int index, int value);

            [DllImport("user32.dll", SetLastError = true, EntryPoint = "DestroyIcon")]
            public static extern bool DestroyIcon(IntPtr icon);

            public static IntPtr SetClassLongPtr(IntPtr hwnd, int index, IntPtr value) {
                if (IntPtr.Size == 8)
                    return SetClassLongPtr64(hwnd, index, value);
                return new IntPtr(SetClassLong32(hwnd, index, value.ToInt32()));
            }
        }

        /// <summary>
        /// Native icon owned by this window; OnClosed destroys it, and Zero means none is held.
        /// </summary>
        private IntPtr taskbarIconHandle_ = IntPtr.Zero;

        /// <summary>
        /// ViewModel is assigned before InitializeComponent, so it is already set when the XAML
        /// loads.
        /// </summary>
        public MainWindow(MainWindowVm viewModel) {
            ViewModel = viewModel;
            InitializeComponent();

            // Lift machine keyboard jogging above toolbox textboxes. Listening for
            // both focus events covers clicks and keyboard focus traversal.
            AddHandler(Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(KeyboardFocusChanged), true);
            // Passing true means focus events already handled by child controls still reach
            // KeyboardFocusChanged.
            AddHandler(Keyboard.LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(KeyboardFocusChanged), true);

            // Bindings are created on each activation and disposed with the activation scope, so
            // they are not duplicated across activations.
            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.Title)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.MainMenuVm, view => view.mainMenu.ViewModel)
                    .DisposeWith(disposables);                
                
                this.OneWayBind(ViewModel, vm => vm.ActiveWorkspaceVm, view => view.workspaceHost.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.NcProgramFlyoutVm.NcCodeDisplayVm, view => view.hostNcProgramCode.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NcProgramFlyoutVm.HideCommand, view => view.hostNcProgramCode.HeaderCloseCommand)
                    .DisposeWith(disposables);
                // Maps the flyout's IsVisible flag to Visibility; Collapsed also removes the
                // flyout from layout.
                this.WhenAnyValue(x => x.ViewModel.NcProgramFlyoutVm.IsVisible)
                    .Select(visible => visible ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, view => view.ncProgramFlyout.Visibility)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.NotificationPopupVm, view => view.popupNoteHost.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.KeyboardShortcutToastVm, view => view.shortcutToast.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BackgroundTasksVm, view => view.backgroundTasks.ViewModel)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Dragging right narrows the flyout. For example, with ActualWidth 400 and
        /// HorizontalChange 20, width becomes 380, is raised to MinWidth if below it, and is capped
        /// by MaxWidth only when MaxWidth is finite and not NaN.
        /// </summary>
        private void NcProgramResizeThumb_DragDelta(object sender, DragDeltaEventArgs e) {
            double width = ncProgramFlyout.ActualWidth - e.HorizontalChange;
            width = Math.Max(ncProgramFlyout.MinWidth, width);
            if (!double.IsInfinity(ncProgramFlyout.MaxWidth) && !double.IsNaN(ncProgramFlyout.MaxWidth))
                width = Math.Min(ncProgramFlyout.MaxWidth, width);
            ncProgramFlyout.Width = width;
        }

        /// <summary>
        /// The window handle exists from this point on, which ForceTaskbarClassIcon needs.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            ForceTaskbarClassIcon();
        }

        protected override void OnClosed(EventArgs e) {
            // Clears the keyboard-input flag in the view model so that no lock outlives the
            // window.
            ViewModel?.SetKeyboardInputFocused(false);

            if (taskbarIconHandle_ != IntPtr.Zero) {
                // The handle from GetHicon stays alive after the Bitmap is disposed, so it must be
                // freed here with DestroyIcon.
                NativeMethods.DestroyIcon(taskbarIconHandle_);
                taskbarIconHandle_ = IntPtr.Zero;
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Does nothing unless Icon is a BitmapSource and the handle exists. The image is encoded
        /// as PNG into memory, loaded as a System.Drawing Bitmap, and turned into an HICON. That
        /// one HICON is set as both the large and the small class icon.
        /// </summary>
        private void ForceTaskbarClassIcon() {
            BitmapSource iconImage = Icon as BitmapSource;
            if (iconImage == null)
                return;

            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero)
                return;

            using (MemoryStream iconData = new MemoryStream()) {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(iconImage));
                encoder.Save(iconData);
                // Rewinds the stream so the Bitmap reads from the start of the encoded PNG.
                iconData.Position = 0;

                using (Bitmap iconBitmap = new Bitmap(iconData)) {
                    taskbarIconHandle_ = iconBitmap.GetHicon();
                }
            }

            if (taskbarIconHandle_ == IntPtr.Zero)
                return;

            NativeMethods.SetClassLongPtr(hwnd, NativeMethods.GCLP_HICON, taskbarIconHandle_);
            NativeMethods.SetClassLongPtr(hwnd, NativeMethods.GCLP_HICONSM, taskbarIconHandle_);
        }

        private void PreviewKeyUp_Event(object sender, KeyEventArgs e) {
            if (ViewModel != null)
                ViewModel.KeyUp(e);
        }

        private void Window_Deactivated(object sender, EventArgs e) {
            if (ViewModel != null)
                ViewModel.Deactivated();
        }

        private void PreviewKeyDown_Event(object sender, KeyEventArgs e) {
            // Escape moves focus to focusLabel, clears the keyboard-input flag, and marks the key
            // handled so the focused control never receives it.
            if (e.Key == Key.Escape) {
                focusLabel.Focus();
                ViewModel?.SetKeyboardInputFocused(false);
                e.Handled = true;
            } else {
                // Rechecks the lock against the current focus; when the focused element requires
                // the machine key lock, the key is not passed to KeyDownPreview.
                if (UpdateKeyboardInputLock())
                    return;

                if (ViewModel != null)
                    ViewModel.KeyDownPreview(e);
            }
        }

        // ------------------------------------------------
        #region ---  Keyboard focus lock  ---

        private void KeyboardFocusChanged(object sender, KeyboardFocusChangedEventArgs e) {
            UpdateKeyboardInputLock(e.NewFocus as DependencyObject);
        }

        /// <summary>
        /// Called with the new focus target from the focus events, or with no argument from
        /// key-down, in which case it falls back to Keyboard.FocusedElement. It pushes the result
        /// to the view model and returns it.
        /// </summary>
        private bool UpdateKeyboardInputLock(DependencyObject focusedElement = null) {
            focusedElement = focusedElement ?? Keyboard.FocusedElement as DependencyObject;
            bool requiresMachineKeys = MachineKeyboardFocusGuard.RequiresMachineKeyLock(focusedElement);
            ViewModel?.SetKeyboardInputFocused(requiresMachineKeys);
            return requiresMachineKeys;
        }

        #endregion
    }
}
