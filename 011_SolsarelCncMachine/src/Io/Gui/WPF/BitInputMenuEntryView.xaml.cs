/*
 * Shows a bit input as a menu button with an icon and a title, or as an icon-only compact button.
 * When the view activates, it binds the icon and title from the view model and sets the icon
 * colour from two streams. The first is the input's value: the icon takes the highlight brush
 * while the value is true. The second is the title's foreground, which the icon follows unless it
 * is highlighted. Disposing the activation scope ends all of these subscriptions.
 */
using Solsarel.Cnc.Machine.Io.Gui;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows.Controls;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace Solsarel.Cnc.Machine.Io.Gui.WPF
{
    public partial class BitInputMenuEntryView : BitInputMenuEntryViewBase
    {
        private readonly Brush highlightColor_;

        public BitInputMenuEntryView(Brush highlightColor, bool showTitle = true)
        {
            InitializeComponent();
            highlightColor_ = highlightColor;

            // Compact mode fixes the button at 34 by 30. It hides the title with Hidden, which
            // still reserves its layout space, unlike Collapsed.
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
                // ObserveOnDispatcher moves each value change onto the UI thread before the brush
                // is set. Highlighting needs a non-null brush, HighlightWhenTrue and a true value;
                // otherwise the icon takes the title colour.
                ViewModel.Input.ValueObs.ObserveOnDispatcher().Subscribe(val => {
                    if (highlightColor_ != null && ViewModel.HighlightWhenTrue && val)
                    {
                        imgIcon.Foreground = highlightColor_;
                    }
                    else
                    {
                        imgIcon.Foreground = txtTitle.Foreground;
                    }
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.txtTitle.Foreground).ObserveOnDispatcher().Subscribe(val =>
                {
                    // Compares by reference, so a highlighted icon keeps its brush when the title
                    // colour changes. The next false value restores the title colour.
                    if (imgIcon.Foreground != highlightColor_)
                    {
                        imgIcon.Foreground = val;
                    }
                }).DisposeWith(disposables);

                // Checked once per activation: the tooltip is bound only if the view model already
                // has non-empty text.
                if (!string.IsNullOrEmpty(ViewModel?.Tooltip))
                {
                    this.OneWayBind(ViewModel, vm => vm.Tooltip, view => view.ToolTip).DisposeWith(disposables);
                }
            });
        }
    }
}
