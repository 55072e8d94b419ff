/*
 * Hosts the screen for overriding machine cut settings by handing each setting's input view model
 * (voltage, current, kerf, pierce and cut heights, feed, rapid and R-plane heights) to a matching
 * view-model host control. The button's caption and enabled state are also bound from the view
 * model. These bindings exist only while the view is activated. A click on the button calls
 * ApplyOverride on the view model. The focus handlers call LockKeys and UnlockKeys on the view
 * model as a control gains and loses keyboard focus.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Tech.Plasma.Gui.Selection;
using ReactiveUI;

namespace Solsarel.Cnc.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaction logic for MachineCutSettingOverrideView.xaml
    /// </summary>
    public partial class MachineCutSettingOverrideView : MachineCutSettingOverrideViewBase
    {
        #region PublicDataAccessors
        #endregion PublicDataAccessors

        #region Constructors
        public MachineCutSettingOverrideView(
            )
        {
            // Creates the named controls from the XAML, such as vmhostVoltage and
            // btnApplyOverride, that the bindings below target.
            InitializeComponent();
            // The bindings are rebuilt on each activation and added to the disposables, so they
            // are released when the view deactivates.
            this.WhenActivated(disposables =>
            {
                // Bind the values of machine cut setting view model
                this.OneWayBind(ViewModel, viewModel => viewModel.VoltageInputVm, view => view.vmhostVoltage.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, viewModel => viewModel.CurrentInputVm, view => view.vmhostCurrent.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, viewModel => viewModel.KerfWidthInputVm, view => view.vmHostKerf.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, viewModel => viewModel.PierceHeightInputVm, view => view.vmhostPierceHeight.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, viewModel => viewModel.PierceDelayInputVm, view => view.vmhostPierceDelay.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, viewModel => viewModel.CutHeightInputVm, view => view.vmhostCutHeight.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, viewModel => viewModel.CutFeedInputVm, view => view.vmhostCutFeed.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, viewModel => viewModel.RapidHeightInputVm, view => view.vmhostRapidHeight.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, viewModel => viewModel.RPlaneHeightInputVm, view => view.vmhostRPlaneHeight.ViewModel).DisposeWith(disposables);

                // One-way binding, so the view model alone decides what the button says and
                // whether it can be pressed.
                this.OneWayBind(ViewModel, viewModel => viewModel.ApplyOverrideTitle, view => view.btnApplyOverride.Content).DisposeWith(disposables);
                this.OneWayBind(ViewModel,
							viewModel => viewModel.CanApplyOverride,
							view => view.btnApplyOverride.IsEnabled).DisposeWith(disposables);
            });
        }
        #endregion Constructors

        #region CommandDefinitions

        /// <summary>
        /// If no ViewModel is assigned yet, the null-conditional call makes the click do nothing.
        /// </summary>
        private void btnApplyOverride_Click(object sender, RoutedEventArgs e) { ViewModel?.ApplyOverride(); }

        #endregion CommandDefinitions

        #region PublicMethods
        #endregion PublicMethods

        #region PrivateMethods
        /// <summary>
        /// Pairs with Ctrl_LostKeyboardFocus: LockKeys is called on focus gain and UnlockKeys on
        /// focus loss.
        /// </summary>
        private void Ctrl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.LockKeys();
        }

        private void Ctrl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.UnlockKeys();
        }
        #endregion PrivateMethods

    }
}
