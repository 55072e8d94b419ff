/*
 * Drop-down menu button that shows either an icon with a small arrow or a semibold title with its
 * own arrow. Clicking it opens a popup listing the view model's menu groups. On activation the
 * view also activates its view model, and it swaps that activation whenever ViewModel is replaced.
 * ShowMenu is kept two-way in step with the popup's open state.
 */
using MahApps.Metro.IconPacks;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : MenuViewBase
    {
        /// <summary>
        /// Arrow width as a fraction of the icon width: a 20-unit icon gives an 8-unit arrow.
        /// </summary>
        const double ARROW_ICON_SCALE = 0.4;

        #region · Construction and Destruction ·

        public MenuView()
        {
            InitializeComponent();
            // Sets the initial size, because the width subscription below only runs once the view
            // is activated.
            imgArrow.Width = ARROW_ICON_SCALE * imgIcon.Width;

            this.WhenActivated((CompositeDisposable disposables) =>
            {
                // Holds the current view model's activation. Assigning a new one disposes the
                // previous one, and a null view model gets Disposable.Empty. Deactivation disposes
                // whichever activation is current.
                var viewModelActivation = new SerialDisposable().DisposeWith(disposables);

                // Activate the view model
                this.WhenAnyValue(x => x.ViewModel)
                    .Subscribe(vm => viewModelActivation.Disposable = vm?.Activator.Activate() ?? System.Reactive.Disposables.Disposable.Empty)
                    .DisposeWith(disposables);


                // With an icon, the header grid, icon and small arrow show and the title is normal
                // weight. Without one, only the title arrow shows and the title is semibold.
                // IconKey is read here only when ViewModel itself is assigned.
                this.WhenAnyValue(x => x.ViewModel)
                    .Select(vm => vm?.IconKey)
                    .Subscribe(iconKey =>
                    {
                        bool iconAvailable = !String.IsNullOrEmpty(iconKey);
                        grdIconHeader.Visibility = iconAvailable ? Visibility.Visible : Visibility.Collapsed;
                        imgIcon.Visibility = iconAvailable ? Visibility.Visible : Visibility.Collapsed;
                        imgArrow.Visibility = iconAvailable ? Visibility.Visible : Visibility.Collapsed;
                        imgTitleArrow.Visibility = iconAvailable ? Visibility.Collapsed : Visibility.Visible;
                        txtTitle.FontWeight = iconAvailable ? System.Windows.FontWeights.Normal : System.Windows.FontWeights.SemiBold;
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IconKey, view => view.imgIcon.Kind)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel)
                    .Select(vm => vm?.Tooltip)
                    .Subscribe(tooltip => 
                    {
                        // An empty tooltip becomes null so that no blank tooltip is shown.
                        ToolTip = String.IsNullOrEmpty(tooltip) ? null : tooltip;
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.MenuGroups, view => view.lstMenuGroups.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Enabled, view => view.IsEnabled)
                    .DisposeWith(disposables);

                // Two-way, so the popup closing writes false back to ShowMenu, and setting
                // ShowMenu opens the popup.
                this.Bind(ViewModel, vm => vm.ShowMenu, view => view.popMenu.IsOpen)
                    .DisposeWith(disposables);

                // Keeps the arrow at 0.4 of the icon width when the icon is resized.
                this.WhenAnyValue(x => x.imgIcon.Width)
                    .Subscribe(width =>
                    {
                        imgArrow.Width = width * ARROW_ICON_SCALE;
                    })
                    .DisposeWith(disposables);
            });
        }

        #endregion

        #region · Event Handling ·
        /// <summary>
        /// Only opens the menu; closing reaches the view model through the IsOpen binding.
        /// </summary>
        private void btnCmd_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.ShowMenu = true;
        }

        #endregion

    }
}
