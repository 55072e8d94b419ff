/*
 * Offers a radio-button choice of jog increments and keeps it in two-way sync with the
 * JogController's MachineJogIncrement. The list holds a CONT entry with value -1, followed by the
 * given or default increments. Values are matched with a 1e-6 tolerance in both directions, so an
 * update from one side does not come back as a change from the other. Both subscriptions run on
 * the dispatcher and live in cleanup_, which Dispose releases together with the source list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using DynamicData;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    public class JogIncrementSelectionVm : VmBase, IDisposable
    {
        public RadioButtonGroupVm JogIncrementsRadioVm { get; }

        public string Title => Translator.Translate("Jog Distance");

        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private readonly SourceList<IDisplayableValue> increments_ = new SourceList<IDisplayableValue>();
        private readonly JogController jogController_;
        private bool disposed_;

        public JogIncrementSelectionVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            JogController jogController,
            IEnumerable<double> increments = null)
            : base(schedulerProvider, translator)
        {
            jogController_ = jogController ?? throw new ArgumentNullException(nameof(jogController));

            // Add the CONT option.
            increments_.Add(new DisplayableProxy<double>(-1d, Translator.Translate("CONT")));
            // Without supplied increments the catalog defaults are used; each label is the value
            // formatted with the translator's format provider.
            IEnumerable<double> values = increments ?? JogIncrementCatalog.DefaultIncrements;
            foreach (double inc in values)
            {
                increments_.Add(new DisplayableProxy<double>(inc, inc.ToString(Translator.FormatProvider)));
            }

            JogIncrementsRadioVm = new RadioButtonGroupVm(increments_.AsObservableList(), SchedulerProvider);

            // Seeds the selection before the subscriptions exist; if the controller's increment is
            // not in the list, this is null.
            JogIncrementsRadioVm.SelectedValue = FindIncrement(jogController_.MachineJogIncrement);

            jogController_
                .WhenAnyValue(x => x.MachineJogIncrement)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ =>
                {
                    double increment = jogController_.MachineJogIncrement;
                    IDisplayableValue display = FindIncrement(increment);
                    // When the increment matches no entry, display is null; the loop below then
                    // clears every button so that no stale choice stays visible.
                    if (!ReferenceEquals(JogIncrementsRadioVm.SelectedValue, display))
                    {
                        JogIncrementsRadioVm.SelectedValue = display;
                    }

                    if (display == null && JogIncrementsRadioVm.Buttons != null)
                    {
                        foreach (RadioButtonVm button in JogIncrementsRadioVm.Buttons)
                        {
                            button.Selected = false;
                        }
                    }
                })
                .DisposeWith(cleanup_);

            this.WhenAnyValue(x => x.JogIncrementsRadioVm.SelectedValue)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ =>
                {
                    // Only a DisplayableProxy<double> selection is pushed, and only when it
                    // differs by more than 1e-6; picking CONT sets the controller's increment to
                    // -1.
                    if (JogIncrementsRadioVm.SelectedValue is DisplayableProxy<double> selected &&
                        Math.Abs(jogController_.MachineJogIncrement - selected.Value) > 1e-6)
                    {
                        jogController_.MachineJogIncrement = selected.Value;
                    }
                })
                .DisposeWith(cleanup_);
        }

        private IDisplayableValue FindIncrement(double increment)
        {
            // Returns null when no entry lies within 1e-6; for example, 0.1000000001 matches an
            // entry of 0.1, while a value absent from the list gives null.
            return increments_.Items.OfType<DisplayableProxy<double>>().FirstOrDefault(x => Math.Abs(x.Value - increment) < 1e-6);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposed_ makes repeated calls do nothing, and managed resources are released only
            // on the path from Dispose().
            if (!disposed_)
            {
                if (disposing)
                {
                    // Subscriptions are disposed first, so they stop before the source list that
                    // FindIncrement reads is disposed.
                    cleanup_.Dispose();
                    increments_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
