/*
 * Edits the positive and negative jog keys for one axis, with a text box view model for each key.
 * On activation the current Model is pushed into both boxes, and then each box is watched. A typed
 * code replaces Model with a new JogKeyEntry that copies the axis and the other key. AssignModel
 * stores a model from outside and refreshes the boxes and the axis caption.
 */
using System;
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Cnc.Machine;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    public class JogKeyEntryVm : EditableVmBase<JogKeyEntry>
    {
        public string AxisCoordinate
        {
            // Falls back to index 0 when there is no model; with AxisIndex 2 the caption is
            // AxisNames[2] followed by "-" and the translated "Axis".
            get { return MachineStrings.AxisNames[Model == null ? 0 : Model.AxisIndex] + "-" + Translator.Translate("Axis"); }
        }

        public TitledIntTextBoxVm PositiveKeyCodeVm
        {
            get; private set;
        }

        public TitledIntTextBoxVm NegativeKeyCodeVm
        {
            get; private set;
        }

        public string TeachTitle { get; }

        public JogKeyEntryVm(EditingVmCommonServices services):
            base(services)
        {
            TeachTitle = Translator.Translate("Teach Key");
            PositiveKeyCodeVm = new TitledIntTextBoxVm(Translator.Translate("Positive Key"), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            NegativeKeyCodeVm = new TitledIntTextBoxVm(Translator.Translate("Negative Key"), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            this.WhenActivated((disposables) => 
            {
                UpdateVmsWithModel(Model);
                // Watch for changes to keycodes.
                this.WatchVmValue(SchedulerProvider, x => x.PositiveKeyCodeVm.UserInput.Value, (keycode) =>
                {
                    // Both -1 and an unchanged code are ignored. The callback reads Model
                    // directly, so it expects Model to be set.
                    if(keycode == Model.PositiveKeyCode || keycode == -1)
                    {
                        return;
                    }
                    JogKeyEntry jogEntry = new JogKeyEntry
                    {
                        AxisIndex = Model.AxisIndex,
                        PositiveKeyCode = keycode,
                        NegativeKeyCode = Model.NegativeKeyCode,
                    };
                    Model = jogEntry;
                }, 
                disposables);

                this.WatchVmValue(SchedulerProvider, x => x.NegativeKeyCodeVm.UserInput.Value, (keycode) =>
                {
                    // Mirrors the positive handler: the axis and positive key are copied, and only
                    // the negative key changes.
                    if (keycode == Model.NegativeKeyCode || keycode == -1)
                    {
                        return;
                    }
                    JogKeyEntry jogEntry = new JogKeyEntry
                    {
                        AxisIndex = Model.AxisIndex,
                        PositiveKeyCode = Model.PositiveKeyCode,
                        NegativeKeyCode = keycode,
                    };
                    Model = jogEntry;
                },
                disposables);
            });
        }

        public override void AssignModel(JogKeyEntry model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            base.AssignModel(model);
            UpdateVmsWithModel(model);
        }
        
        private void UpdateVmsWithModel(JogKeyEntry model)
        {
            if (model != null)
            {
                // AxisCoordinate is derived from the model, so it needs an explicit change notice
                // whenever a model is pushed in.
                this.RaisePropertyChanged(nameof(AxisCoordinate));
                PositiveKeyCodeVm.SetValue(model.PositiveKeyCode);
                NegativeKeyCodeVm.SetValue(model.NegativeKeyCode);
            }
        }
    }
}
