/*
 * Settings view for input bindings. It feeds live key presses to its view model and shows the view
 * model's titles, keyboard preview rows, resolved chord and action, default key-map presets and a
 * nested binding configuration view. All bindings are made in WhenActivated and disposed when the
 * view deactivates. Key down and key up events are reduced to one integer code by GetKeyCode and
 * passed to KeyboardKeyPressed and KeyboardKeyReleased, and on unload the view model clears its
 * preview.
 */
using Solsarel.Cnc.Machine.Jogging.Gui;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;

namespace Solsarel.Mint.Settings.Gui
{
    /// <summary>
    /// Non-generic base type that gives the partial view a concrete ReactiveUserControl of
    /// InputBindingSettingsVm to derive from; it adds no behavior of its own.
    /// </summary>
    public class InputBindingSettingsViewBase : ReactiveUserControl<InputBindingSettingsVm>
    {
        public InputBindingSettingsViewBase()
        {
        }
    }

    public partial class InputBindingSettingsView : InputBindingSettingsViewBase
    {
        public InputBindingSettingsView()
        {
            InitializeComponent();

            // Each binding is added to disposables, so it is torn down when the view deactivates
            // and rebuilt on the next activation.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel,
                    vm => vm.KeyboardMonitorTitle,
                    view => view.grpKeyboardMonitor.Header
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.KeyboardPreviewVm.MainRows,
                    view => view.lstKeyboardMainRows.ItemsSource
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.KeyboardPreviewVm.NavigationRows,
                    view => view.lstKeyboardNavigationRows.ItemsSource
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.KeyboardPreviewVm.NumpadRows,
                    view => view.lstKeyboardNumpadRows.ItemsSource
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ResolvedChordTitle,
                    view => view.txtResolvedChordTitle.Text
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.KeyboardPreviewVm.ResolvedChord,
                    view => view.txtResolvedChord.Text
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ResolvedActionTitle,
                    view => view.txtResolvedActionTitle.Text
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.KeyboardPreviewVm.ResolvedAction,
                    view => view.txtResolvedAction.Text
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.PresetGroupTitle,
                    view => view.grpApplyDefault.Header
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.AvailablePresetsTitle,
                    view => view.hdrAvailableMaps.Text
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ApplyPresetTitle,
                    view => view.btnApplyMap.Content
                ).DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.DefaultMaps,
                    view => view.cmbMaps.ItemsSource
                ).DisposeWith(disposables);

                // Two-way binding: picking an entry in the combo box updates SelectedDefaultMap,
                // and a change in the view model moves the combo box selection.
                this.Bind(ViewModel,
                    vm => vm.SelectedDefaultMap,
                    view => view.cmbMaps.SelectedItem
                ).DisposeWith(disposables);

                // Clicking btnApplyMap runs AssignDefaultMap, and the button's enabled state
                // follows whether the command can execute.
                this.BindCommand(ViewModel,
                    vm => vm.AssignDefaultMap,
                    view => view.btnApplyMap
                ).DisposeWith(disposables);

                // Hands a child view model to the nested host so that its own view renders the
                // detailed binding configuration.
                this.OneWayBind(ViewModel,
                    vm => vm.InputBindingConfigVm,
                    view => view.hostInputBindingConfig.ViewModel
                ).DisposeWith(disposables);
            });
        }

        private void InputBindingSettingsViewBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives this control keyboard focus so that key events are routed through it to the
            // preview handlers.
            Keyboard.Focus(this);
        }

        private void InputBindingSettingsViewBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Null-conditional because ViewModel may not be assigned when the control unloads.
            ViewModel?.ClearKeyboardPreview();
        }

        private void InputBindingSettingsViewBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Auto-repeat events from a held key are dropped, so holding a key reports one press;
            // key up has no such filter.
            if (e.IsRepeat)
            {
                return;
            }

            ViewModel?.KeyboardKeyPressed(GetKeyCode(e));
        }

        private void InputBindingSettingsViewBase_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            ViewModel?.KeyboardKeyReleased(GetKeyCode(e));
        }

        /// <summary>
        /// With Alt held, WPF reports Key.System and puts the real key in SystemKey, and when an
        /// IME handles the key it reports Key.ImeProcessed with the real key in ImeProcessedKey.
        /// The resolved Key value is cast to int and passed to NormalizeKeyCode.
        /// </summary>
        private static int GetKeyCode(KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            if (key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }

            return InputBindingKeyboardPreviewVm.NormalizeKeyCode((int)key);
        }
    }
}
