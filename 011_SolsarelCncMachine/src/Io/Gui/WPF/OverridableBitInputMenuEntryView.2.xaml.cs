/*
 * Shows an overridable bit input as a menu button with an icon and a title, or in an icon-only
 * compact form. On activation it binds the icon, the title, an optional tooltip and the button's
 * command to the view model. The icon takes the highlight brush while the override is active or
 * the input value is true. Otherwise it follows the title's foreground. Disposing the activation
 * scope ends every binding.
 */
using Solsarel.Cnc.Machine.Io.Gui;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace Solsarel.Cnc.Machine.Io.Gui.WPF
{
    public partial class OverridableBitInputMenuEntryView : OverridableBitInputMenuEntryViewBase
    {
        private readonly Brush highlightColor_;

        /// <summary>
        /// The highlight brush defaults to null, which turns highlighting off, so the icon always
        /// shows the title colour.
        /// </summary>
        public OverridableBitInputMenuEntryView(Brush highlightColor = null, bool showTitle = true)
        {
            highlightColor_ = highlightColor;
            InitializeComponent();

            if (!showTitle)
            {
                btnCmd.Width = 34;
                btnCmd.MinWidth = 34;
                btnCmd.Height = 30;
                btnCmd.Padding = new Thickness(3, 1, 3, 1);
                txtTitle.Visibility = System.Windows.Visibility.Hidden;
                imgIcon.Width = 22;
                imgIcon.Height = 22;
            }

            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel, vm => vm.IconKey, view => view.imgIcon.Kind).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text).DisposeWith(disposables);
                // Merging the two streams re-runs the check on either change. The pushed value is
                // ignored and the current OverrideActive and Value properties are read, so both
                // count at once.
                ViewModel.Input.ValueObs.Merge(ViewModel.Input.OverrideActiveObs).ObserveOnDispatcher().Subscribe(_ => {
                    if (highlightColor_ != null && ViewModel.HighlightWhenTrue)
                    {
                        // Example: with the override active and Value false, the icon is still
                        // highlighted. Only when both are false does it return to the title
                        // colour.
                        if (ViewModel.Input.OverrideActive || ViewModel.Input.Value)
                        {
                            imgIcon.Foreground = highlightColor_;
                        }
                        else
                        {
                            imgIcon.Foreground = txtTitle.Foreground;
                        }
                    }
                    else
                    {
                        imgIcon.Foreground = txtTitle.Foreground;
                    }
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.txtTitle.Foreground).ObserveOnDispatcher().Subscribe(val =>
                {
                    // A change to the title colour is copied to the icon only while the icon does
                    // not hold the highlight brush.
                    if (imgIcon.Foreground != highlightColor_)
                    {
                        imgIcon.Foreground = val;
                    }
                }).DisposeWith(disposables);

                // The tooltip is bound only when the view model has non-empty text at activation.
                if (!string.IsNullOrEmpty(ViewModel?.Tooltip))
                {
                    this.OneWayBind(ViewModel, vm => vm.Tooltip, view => view.ToolTip).DisposeWith(disposables);
                }
                // Clicking the button runs the view model's Execute command, and the command's
                // can-execute state enables or disables the button.
                this.BindCommand(ViewModel, vm => vm.Execute, view => view.btnCmd).DisposeWith(disposables);
            });
        }
    }
}
