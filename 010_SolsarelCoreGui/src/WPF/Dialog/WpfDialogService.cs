/*
 * Implements IDialogService with WPF and WinForms dialogs. When RootWindow is set, each public
 * method runs its dialog through that window's Dispatcher.Invoke, so a caller on another thread
 * blocks until the dialog closes. Every dialog runs inside a ModalWindowScope, which dims the root
 * window and closes its open popups, then restores the opacity and reopens those popups when
 * disposed. The root window serves as owner and gets dimmed only while it is loaded, as
 * GetUsableRootWindow decides.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;

using Microsoft.Win32;

using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui.WPF.Dialog
{
    public class WpfDialogService : IDialogService
    {
        private readonly ITranslationProvider translator_;

        /// <summary>
        /// Null means dialogs run on the calling thread with no owner and no dimming.
        /// </summary>
        public Window? RootWindow { get; set; }

        public WpfDialogService(ITranslationProvider translator)
        {
            this.translator_ = translator ?? throw new ArgumentNullException(nameof(translator));
        }

        public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor)
        {
            if (RootWindow is not null)
            {
                // Invoke is synchronous. Called from the dispatcher's own thread, it runs the
                // delegate directly.
                return RootWindow.Dispatcher.Invoke(() => ShowMessageDialogInternal(descriptor));
            }
            else
            {
                return ShowMessageDialogInternal(descriptor);
            }
        }

        private DialogResultStandard ShowMessageDialogInternal(DialogDescriptor descriptor)
        {
            // The initializer runs after the constructor, so this replaces the owner the view set
            // for itself. An unloaded or absent root leaves the dialog with no owner.
            var model = new DialogMessageView(translator_, descriptor)
            {
                Owner = GetUsableRootWindow(),
            };

            // The result is read while the scope is still open, and the root window is restored
            // only after the dialog has closed.
            using (new ModalWindowScope(GetUsableRootWindow()))
            {
                model.ShowDialog();

                return model.DialogResultMessage;
            }
        }

        /// <summary>
        /// Wraps a WPF window's Win32 handle so the WinForms folder browser can be given an owner.
        /// </summary>
        private sealed class WindowHandle : System.Windows.Forms.IWin32Window
        {
            public IntPtr Handle { get; }

            public WindowHandle(Window window)
            {
                Handle = new WindowInteropHelper(window).Handle;
            }
        }

        private sealed class ModalWindowScope : IDisposable
        {
            /// <summary>
            /// Math.Min caps opacity at this value without brightening a window that is already
            /// fainter: 1.0 becomes 0.65, while 0.5 stays 0.5.
            /// </summary>
            private const double DimmedOpacity = 0.65;
            private readonly Window? rootWindow_;
            private readonly double originalOpacity_;
            private readonly List<Popup> openPopups_ = new();

            public ModalWindowScope(Window? rootWindow)
            {
                rootWindow_ = rootWindow;
                if (rootWindow_ is null)
                {
                    return;
                }

                // The original opacity is captured before dimming so Dispose can restore it
                // exactly.
                originalOpacity_ = rootWindow_.Opacity;
                FindAndCloseOpenPopups(rootWindow_);
                rootWindow_.Opacity = Math.Min(originalOpacity_, DimmedOpacity);
            }

            public void Dispose()
            {
                if (rootWindow_ is null)
                {
                    return;
                }

                rootWindow_.Opacity = originalOpacity_;
                foreach (var popup in openPopups_)
                {
                    // Only popups whose placement target is still visible are reopened.
                    if (popup.PlacementTarget is not null && popup.PlacementTarget.IsVisible)
                    {
                        popup.IsOpen = true;
                    }
                }
            }

            /// <summary>
            /// Depth-first over the visual tree. Each open popup is remembered and closed, and the
            /// walk also descends into every child.
            /// </summary>
            private void FindAndCloseOpenPopups(DependencyObject parent)
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is Popup popup && popup.IsOpen)
                    {
                        openPopups_.Add(popup);
                        popup.IsOpen = false;
                    }

                    FindAndCloseOpenPopups(child);
                }
            }
        }

        public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor)
        {
            if (RootWindow is not null)
            {
                return RootWindow.Dispatcher.Invoke(() => ShowFileDialogInternal(descriptor));
            }
            else
            {
                return ShowFileDialogInternal(descriptor);
            }
        }

        private FileDialogResult ShowFileDialogInternal(DialogDescriptorFiles descriptor)
        {
            FileDialog? fileDialog = null;
            // Save and open types each build a FileDialog. Any other DialogType falls through to
            // the folder browser branch, which returns on its own.
            if (descriptor.DialogType == FileDialogType.SaveFileDialog)
            {
                fileDialog = new SaveFileDialog()
                {
                    Title = translator_.Translate(descriptor.Title),
                    Filter = descriptor.Extensions.GetStringFilter(translator_)
                };

                if (!String.IsNullOrEmpty(descriptor.DefaultDirectory))
                {
                    // Slashes are normalized first, then GetFullPath resolves a relative path
                    // against the current working directory.
                    fileDialog.InitialDirectory = System.IO.Path.GetFullPath(descriptor.DefaultDirectory.NormalizeFileSlashes());
                }
            }
            else if (descriptor.DialogType == FileDialogType.OpenFileDialog)
            {
                fileDialog = new OpenFileDialog()
                {
                    Title = translator_.Translate(descriptor.Title),
                    Filter = descriptor.Extensions.GetStringFilter(translator_)
                };

                if (!string.IsNullOrEmpty(descriptor.DefaultDirectory))
                {
                    fileDialog.InitialDirectory = System.IO.Path.GetFullPath(descriptor.DefaultDirectory.NormalizeFileSlashes());
                }
            }
            else
            {
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (!String.IsNullOrEmpty(descriptor.DefaultDirectory))
                {
                    folderBrowserDialog.SelectedPath = System.IO.Path.GetFullPath(descriptor.DefaultDirectory.NormalizeFileSlashes()) ?? String.Empty;
                }

                // A using declaration, so the scope stays open until the method returns, after the
                // result is built.
                using var modalScope = new ModalWindowScope(GetUsableRootWindow());
                var ownerWindow = GetUsableRootWindow();
                var folderResult = ownerWindow is null
                    ? folderBrowserDialog.ShowDialog()
                    : folderBrowserDialog.ShowDialog(new WindowHandle(ownerWindow));

                // Any outcome other than Cancel counts as Okay, and the chosen path comes back as
                // a one-item array.
                if (folderResult != System.Windows.Forms.DialogResult.Cancel)
                {
                    return new FileDialogResult(DialogResult.Okay, [folderBrowserDialog.SelectedPath]);
                }
                else
                {
                    return new FileDialogResult(DialogResult.Cancel, null);
                }
            }

            // Fetched once so that dimming and ownership use the same window.
            var modalOwner = GetUsableRootWindow();
            bool? result;
            using (var modalScope = new ModalWindowScope(modalOwner))
            {
                result = modalOwner is null
                    ? fileDialog.ShowDialog()
                    : fileDialog.ShowDialog(modalOwner);
            }

            // ShowDialog returns a nullable bool. Only true means Okay; false or null gives Cancel
            // with no paths.
            if (result == true)
            {
                // FileNames holds every selected file, which allows more than one for an open
                // dialog.
                return new FileDialogResult(DialogResult.Okay, fileDialog.FileNames);
            }
            else
            {
                return new FileDialogResult(DialogResult.Cancel, null);
            }
        }

        /// <summary>
        /// Returns RootWindow only once it is loaded, and null otherwise.
        /// </summary>
        private Window? GetUsableRootWindow()
        {
            if (RootWindow is null || !RootWindow.IsLoaded)
            {
                return null;
            }
            return RootWindow;
        }
    }
}
