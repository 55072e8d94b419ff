/*
 * Backs the input-binding settings page, holding an editor for the keyboard jog configuration, a
 * list of preset key maps and the keyboard preview. A command copies the selected preset into the
 * editor. While the page is active, every model the editor publishes is written to the keyboard
 * controller's Config and handed to the preview as its resolver, so edits take effect and the
 * preview resolves against them. Raw key codes from the view are normalized here before they reach
 * the preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Jogging.Gui;
using Solsarel.Core.Gui;

namespace Solsarel.Mint.Settings.Gui
{
    public class InputBindingSettingsVm : VmBase, ISettingsVm
    {
        private readonly EditingVmCommonServices services_;
        private readonly KeyboardController keyboardController_;
        private KeyMap selectedDefaultMap_;

        public string PresetGroupTitle => Translator.Translate("Input Preset");
        public string ApplyPresetTitle => Translator.Translate("Apply Preset");
        public string AvailablePresetsTitle => Translator.Translate("Keyboard Presets");
        public string KeyboardMonitorTitle => Translator.Translate("Keyboard Monitor");
        public string ResolvedChordTitle => Translator.Translate("Chord");
        public string ResolvedActionTitle => Translator.Translate("Action");

        public List<KeyMap> DefaultMaps { get; } = new List<KeyMap>();

        public KeyMap SelectedDefaultMap
        {
            get => selectedDefaultMap_;
            set => this.RaiseAndSetIfChanged(ref selectedDefaultMap_, value);
        }

        public KeyJogConfigVm InputBindingConfigVm { get; }
        public InputBindingKeyboardPreviewVm KeyboardPreviewVm { get; } = new InputBindingKeyboardPreviewVm();

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AssignDefaultMap { get; }

        public InputBindingSettingsVm(
            EditingVmCommonServices services,
            IEnumerable<MachineAxisConfig> axesConfigs,
            KeyboardController keyboardController,
            IMachineKeyCommandRegistry commandRegistry,
            IEnumerable<KeyMap> defaultMaps = null)
            : base(services.SchedulerProvider, services.Translator)
        {
            services_ = services ?? throw new ArgumentNullException(nameof(services));
            keyboardController_ = keyboardController ?? throw new ArgumentNullException(nameof(keyboardController));
            // Reassigning the parameter after the null check means the subscription lambda below
            // captures a non-null registry.
            commandRegistry = commandRegistry ?? throw new ArgumentNullException(nameof(commandRegistry));
            Title = Translator.Translate("Input Bindings");

            InputBindingConfigVm = new KeyJogConfigVm(services_, axesConfigs, commandRegistry);
            if (defaultMaps != null)
                DefaultMaps.AddRange(defaultMaps);
            // Preselects the first preset, or null when none were given, which leaves
            // AssignDefaultMap disabled.
            selectedDefaultMap_ = DefaultMaps.FirstOrDefault();

            // Enabled only while a preset is selected; the action hands that map to the jog key
            // map editor's AssignModel.
            AssignDefaultMap = ReactiveCommand.Create(() =>
            {
                InputBindingConfigVm.JogKeyMapVm.AssignModel(SelectedDefaultMap);
            }, this.WhenAnyValue(x => x.SelectedDefaultMap).Select(x => x != null));

            this.WhenActivated(disposables =>
            {
                // On each activation the editor is loaded from the controller's current Config.
                InputBindingConfigVm.AssignModel(keyboardController_.Config);

                // WhenAnyValue emits the current Model at once and then each change, and every
                // non-null value goes to the controller and preview on the dispatcher; the
                // subscription ends on deactivation.
                this.WhenAnyValue(x => x.InputBindingConfigVm.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model =>
                    {
                        if (model != null)
                        {
                            keyboardController_.Config = model;
                            KeyboardPreviewVm.SetResolver(model, commandRegistry);
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Right-hand modifiers are folded to left ones here, so the preview receives codes that
        /// match its layout.
        /// </summary>
        public void KeyboardKeyPressed(int keyCode)
        {
            KeyboardPreviewVm.KeyPressed(InputBindingKeyboardPreviewVm.NormalizeKeyCode(keyCode));
        }

        public void KeyboardKeyReleased(int keyCode)
        {
            KeyboardPreviewVm.KeyReleased(InputBindingKeyboardPreviewVm.NormalizeKeyCode(keyCode));
        }

        public void ClearKeyboardPreview()
        {
            KeyboardPreviewVm.Clear();
        }
    }
}
