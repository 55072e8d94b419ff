/*
 * Edits a machine axis homing configuration through a set of child editor view models, keeping
 * those editors and the MachineAxisHomingConfig held in Model in step in both directions.
 * CreateVms builds one editor per config field and labels it from Model's field titles, so Model
 * must already hold a config when it runs. On activation the editors are loaded from Model, the
 * three optional GPIO editors receive their sub-configs, and thirteen watchers turn any editor
 * change into a brand new Model that copies every other field. A subscription on Model pushes each
 * replaced config back into the editors on the dispatcher scheduler, and AssignModel does the same
 * synchronously for a config supplied from outside. All subscriptions belong to the activation's
 * disposables, so they end on deactivation and are rebuilt on the next activation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// This class never sets a field on Model; every edit constructs a complete new
    /// MachineAxisHomingConfig and assigns it to Model, and that assignment is what drives the
    /// refresh back into the editors.
    /// </summary>
    public class MachineAxisHomingConfigVm : MachineEditableVmBase<MachineAxisHomingConfig>
    {
        /// <summary>
        /// Text box editors for the five double fields; the watchers read their UserInput, and
        /// UpdateVmsFromConfig writes into them through SetValue.
        /// </summary>
        public TitledDoubleTextBoxVm PositionVm { get; private set; }
        public TitledDoubleTextBoxVm SignalOffsetVm { get; private set; }
        public TitledDoubleTextBoxVm LatchVelocityVm { get; private set; }
        public TitledDoubleTextBoxVm SearchVelocityVm { get; private set; }
        public TitledDoubleTextBoxVm FinalVelocityVm { get; private set; }
        /// <summary>
        /// Flag editors for the four boolean fields; they are read and written through Value alone,
        /// so their watchers observe Value directly.
        /// </summary>
        public TitledValueVm<bool> UseIndexVm { get; private set; }
        public TitledValueVm<bool> IgnoreLimitsVm { get; private set; }
        public TitledValueVm<bool> IsSharedVm { get; private set; }
        public TitledValueVm<bool> IsVolatileVm { get; private set; }
        /// <summary>
        /// Integer editor for Sequence; it is read through UserInput like the doubles but compared
        /// exactly, with no tolerance.
        /// </summary>
        public TitledIntTextBoxVm SequenceVm { get; private set; }
        /// <summary>
        /// Optional wrappers around a GPIO editor; their Model is the GPIO sub-config handed to
        /// them, and a change of that reference is what the GPIO watchers react to.
        /// </summary>
        public OptionalEditableVm<MachineGpioConfig> SignalGpioVm { get; private set; }
        public OptionalEditableVm<MachineGpioConfig> TandemSignalGpioVm { get; private set; }
        public OptionalEditableVm<MachineGpioConfig> IndexGpioVm { get; private set; }

        /// <summary>
        /// The constructor only builds state and registers the activation logic; no watcher or
        /// Model subscription exists until the view model is activated.
        /// </summary>
        public MachineAxisHomingConfigVm(EditingVmCommonServices services) :
            base(services)
        {
            // Must come before CreateVms, which reads Model's field titles to label each editor;
            // with Model still null, that call would throw on the first title access.
            Model = MachineAxisHomingConfig.GetDefaultConfig();
            // Runs once per instance, so every later activation reuses the same editors and the
            // titles taken from the default config.
            CreateVms();
            // Runs on each activation; the disposables passed in are disposed on deactivation,
            // removing the watchers and the Model subscription so that repeated activations do not
            // stack duplicate handlers.
            this.WhenActivated(disposables =>
            {
                // Loads the editors from the current Model before any watcher exists, so these
                // writes cannot be turned into a new Model.
                UpdateVmsFromConfig(Model);
                // Hands each optional GPIO editor the very instance Model holds, so the reference
                // comparison in each GPIO watcher finds the two equal and returns early.
                SignalGpioVm.AssignModel(Model.SignalGpio);
                TandemSignalGpioVm.AssignModel(Model.TandemSignalGpio);
                IndexGpioVm.AssignModel(Model.IndexGpio);
                // Created only after the editors already mirror Model, so any value a watcher sees
                // at this point matches Model and passes through the early-return guard.
                CreateWatchers(disposables);

                // WhenAnyValue emits the current Model on subscribe and again whenever Model is
                // replaced, including by the watchers; ObserveOn moves each refresh onto the
                // dispatcher scheduler, so on activation the editors are loaded once directly and
                // once more through this path.
                this.WhenAnyValue(x => x.Model).ObserveOn(SchedulerProvider.Dispatcher).Subscribe(model =>
                {
                    UpdateVmsFromConfig(model);
                }).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Replaces the edited config from outside. A null model throws ArgumentNullException
        /// before any editor is touched, so a failed call leaves the editors and Model as they
        /// were.
        /// </summary>
        public override void AssignModel(MachineAxisHomingConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The three GPIO editors are pointed at the new model's sub-configs before the base
            // class takes the model itself.
            SignalGpioVm.AssignModel(model.SignalGpio);
            TandemSignalGpioVm.AssignModel(model.TandemSignalGpio);
            IndexGpioVm.AssignModel(model.IndexGpio);
            // From here on, Model is read back rather than the parameter, so the editors show
            // whatever the base class stored.
            base.AssignModel(model);
            // Refreshes the editors synchronously instead of waiting for the Model subscription,
            // which exists only while activated and delivers on the dispatcher; this keeps
            // AssignModel effective even before activation.
            UpdateVmsFromConfig(Model);
        }

        /// <summary>
        /// Copies every scalar field of config into its editor; the three GPIO sub-configs are not
        /// handled here and reach their editors only through activation and AssignModel. Called on
        /// activation, by the Model subscription and by AssignModel.
        /// </summary>
        private void UpdateVmsFromConfig(MachineAxisHomingConfig config)
        {
            // The text box editors take values through SetValue, while the flag editors below are
            // set through their Value property.
            PositionVm.SetValue(config.Position.Value);
            SignalOffsetVm.SetValue(config.SignalOffset.Value);
            LatchVelocityVm.SetValue(config.LatchVelocity.Value);
            SearchVelocityVm.SetValue(config.SearchVelocity.Value);
            FinalVelocityVm.SetValue(config.FinalVelocity.Value);
            UseIndexVm.Value = config.UseIndex.Value;
            IgnoreLimitsVm.Value = config.IgnoreLimits.Value;
            IsSharedVm.Value = config.IsShared.Value;
            SequenceVm.SetValue(config.Sequence.Value);
            IsVolatileVm.Value = config.IsVolatile.Value;
        }

        /// <summary>
        /// Builds all thirteen editors; the scalar ones take their titles from the default config
        /// that Model holds at construction time.
        /// </summary>
        private void CreateVms()
        {
            // Bounds of Double.MinValue and Double.MaxValue admit the whole finite double range,
            // negatives included, and all five double editors get the same bounds.
            PositionVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.Position.Title), SchedulerProvider,
                                                   Translator, Double.MinValue, Double.MaxValue);
            // In this .NET custom format, at least one integer digit and one decimal digit are
            // shown, with up to twelve decimals: 2 displays as 2.0, 1.25 as 1.25, and
            // 0.12345678901234 as 0.123456789012.
            PositionVm.SetValueFormat("0.0###########", 12);
            SignalOffsetVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.SignalOffset.Title), SchedulerProvider,
                                                       Translator, Double.MinValue, Double.MaxValue);
            SignalOffsetVm.SetValueFormat("0.0###########", 12);
            LatchVelocityVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.LatchVelocity.Title),
                                                        SchedulerProvider, Translator, Double.MinValue,
                                                        Double.MaxValue);
            LatchVelocityVm.SetValueFormat("0.0###########", 12);
            SearchVelocityVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.SearchVelocity.Title),
                                                         SchedulerProvider, Translator, Double.MinValue,
                                                         Double.MaxValue);
            SearchVelocityVm.SetValueFormat("0.0###########", 12);
            FinalVelocityVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.FinalVelocity.Title),
                                                        SchedulerProvider, Translator, Double.MinValue,
                                                        Double.MaxValue);
            FinalVelocityVm.SetValueFormat("0.0###########", 12);
            // The flag editors get only a translated title here and hold no value from the config
            // until UpdateVmsFromConfig runs.
            UseIndexVm = new TitledValueVm<bool>() { Title = Translator.Translate(Model.UseIndex.Title) };
            IgnoreLimitsVm = new TitledValueVm<bool>() { Title = Translator.Translate(Model.IgnoreLimits.Title) };
            IsSharedVm = new TitledValueVm<bool>() { Title = Translator.Translate(Model.IsShared.Title) };
            // Unlike the doubles, Sequence is given bounds of 0 and Int32.MaxValue, so a negative
            // sequence lies outside the editor's range.
            SequenceVm = new TitledIntTextBoxVm(Translator.Translate(Model.Sequence.Title), SchedulerProvider,
                                                Translator, 0, Int32.MaxValue);
            IsVolatileVm = new TitledValueVm<bool>() { Title = Translator.Translate(Model.IsVolatile.Title) };
            // Each optional GPIO editor wraps its own new MachineGpioConfigVm built from the
            // shared Services; its title is a fixed string run through Translator rather than a
            // title read from Model.
            SignalGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
                                                                     new MachineGpioConfigVm(Services),
                                                                     Translator.Translate("Signal GPIO"));
            TandemSignalGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
                                                                           new MachineGpioConfigVm(Services),
                                                                           Translator.Translate("Tandem Signal GPIO"));
            IndexGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
                                                                    new MachineGpioConfigVm(Services),
                                                                    Translator.Translate("Index GPIO"));
        }

        /// <summary>
        /// Registers one watcher per editor, all disposed with the activation. Each callback reads
        /// the current Model when it runs, so a rebuilt config keeps edits made earlier through
        /// other editors, and every watcher receives the same trailing argument of 250.
        /// </summary>
        private void CreateWatchers(CompositeDisposable disposables)
        {
            // Position watcher: it reacts to the editor's UserInput and fills the first
            // constructor argument.
            this.WatchVmValue(SchedulerProvider, x => x.PositionVm.UserInput.Value,
                              pos =>
                              {
                                  // Compares with PositionVm.ScaledVariance as the tolerance
                                  // instead of using exact equality, so a value matching Model
                                  // within that tolerance, such as one just pushed in by
                                  // UpdateVmsFromConfig, leaves Model as it is.
                                  if (pos.IsEqual(Model.Position.Value, PositionVm.ScaledVariance))
                                  {
                                      return;
                                  }

                                  // The constructor order is position, signal offset, latch,
                                  // search and final velocity, use-index, ignore-limits,
                                  // is-shared, sequence, is-volatile, then the signal, tandem
                                  // signal and index GPIO; every watcher passes all thirteen and
                                  // swaps in only its own value.
                                  Model = new MachineAxisHomingConfig(pos, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value, Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value, Model.UseIndex.Value,
                                                                      Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // Signal offset watcher: the same tolerance guard using SignalOffsetVm's own
            // ScaledVariance, with the new value placed in the second argument.
            this.WatchVmValue(SchedulerProvider, x => x.SignalOffsetVm.UserInput.Value,
                              sigoff =>
                              {
                                  if (sigoff.IsEqual(Model.SignalOffset.Value, SignalOffsetVm.ScaledVariance))
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, sigoff,
                                                                      Model.LatchVelocity.Value, Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value, Model.UseIndex.Value,
                                                                      Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // Latch velocity goes into the third argument; its tolerance is LatchVelocityVm's
            // ScaledVariance, so each double field may use a different threshold.
            this.WatchVmValue(SchedulerProvider, x => x.LatchVelocityVm.UserInput.Value,
                              latchvel =>
                              {
                                  if (latchvel.IsEqual(Model.LatchVelocity.Value, LatchVelocityVm.ScaledVariance))
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value,
                                                                      Model.SignalOffset.Value, latchvel,
                                                                      Model.SearchVelocity.Value, Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value,
                                                                      Model.Sequence.Value, Model.IsVolatile.Value,
                                                                      Model.SignalGpio,
                                                                      Model.TandemSignalGpio, Model.IndexGpio);
                              }, disposables, 250);
            // Search velocity goes into the fourth argument, between latch and final velocity, and
            // is compared within SearchVelocityVm's tolerance.
            this.WatchVmValue(SchedulerProvider, x => x.SearchVelocityVm.UserInput.Value,
                              searchvel =>
                              {
                                  if (searchvel.IsEqual(Model.SearchVelocity.Value, SearchVelocityVm.ScaledVariance))
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value,
                                                                      Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value, searchvel,
                                                                      Model.FinalVelocity.Value, Model.UseIndex.Value,
                                                                      Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // Final velocity goes into the fifth argument; it is the last field compared with a
            // tolerance.
            this.WatchVmValue(SchedulerProvider, x => x.FinalVelocityVm.UserInput.Value,
                              finalvel =>
                              {
                                  if (finalvel.IsEqual(Model.FinalVelocity.Value, FinalVelocityVm.ScaledVariance))
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value,
                                                                      Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value, finalvel,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value,
                                                                      Model.Sequence.Value, Model.IsVolatile.Value,
                                                                      Model.SignalGpio,
                                                                      Model.TandemSignalGpio, Model.IndexGpio);
                              }, disposables, 250);
            // The flag watchers observe Value and compare with plain ==, since booleans need no
            // tolerance; a toggle places useindex in the sixth argument.
            this.WatchVmValue(SchedulerProvider, x => x.UseIndexVm.Value,
                              useindex =>
                              {
                                  if (useindex == Model.UseIndex.Value)
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value, useindex,
                                                                      Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // Ignore-limits fills the seventh argument; if the toggle already equals Model's flag,
            // nothing is rebuilt.
            this.WatchVmValue(SchedulerProvider, x => x.IgnoreLimitsVm.Value,
                              ignorelim =>
                              {
                                  if (ignorelim == Model.IgnoreLimits.Value)
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, ignorelim,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // Is-shared fills the eighth argument, just ahead of sequence.
            this.WatchVmValue(SchedulerProvider, x => x.IsSharedVm.Value,
                              isshared =>
                              {
                                  if (isshared == Model.IsShared.Value)
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      isshared, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // Sequence is read from UserInput like the doubles, but as an int it is compared
            // exactly and fills the ninth argument.
            this.WatchVmValue(SchedulerProvider, x => x.SequenceVm.UserInput.Value,
                              sequence =>
                              {
                                  if (sequence == Model.Sequence.Value)
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value,
                                                                      sequence, Model.IsVolatile.Value,
                                                                      Model.SignalGpio,
                                                                      Model.TandemSignalGpio, Model.IndexGpio);
                              }, disposables, 250);
            // Is-volatile fills the tenth argument, the last of the scalar fields, before the
            // three GPIO references.
            this.WatchVmValue(SchedulerProvider, x => x.IsVolatileVm.Value,
                              isvolatile =>
                              {
                                  if (isvolatile == Model.IsVolatile.Value)
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      isvolatile,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // The GPIO watchers observe the optional editor's Model and compare by reference: a
            // different instance, even one with identical settings, produces a new config, while
            // the instance Model already holds returns early.
            this.WatchVmValue(SchedulerProvider, x => x.SignalGpioVm.Model,
                              siggpio =>
                              {
                                  if (ReferenceEquals(siggpio, Model.SignalGpio))
                                  {
                                      return;
                                  }

                                  // The new signal GPIO goes into the eleventh argument, and the
                                  // tandem and index references are carried over unchanged.
                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      siggpio, Model.TandemSignalGpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // The tandem signal GPIO watcher follows the same reference guard and fills the
            // twelfth argument.
            this.WatchVmValue(SchedulerProvider, x => x.TandemSignalGpioVm.Model,
                              tandemgpio =>
                              {
                                  if (ReferenceEquals(tandemgpio, Model.TandemSignalGpio))
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, tandemgpio,
                                                                      Model.IndexGpio);
                              }, disposables, 250);
            // The index GPIO watcher fills the thirteenth and last argument, so its rebuild copies
            // all twelve other fields from the current Model.
            this.WatchVmValue(SchedulerProvider, x => x.IndexGpioVm.Model,
                              indexgpio =>
                              {
                                  if (ReferenceEquals(indexgpio, Model.IndexGpio))
                                  {
                                      return;
                                  }

                                  Model = new MachineAxisHomingConfig(Model.Position.Value, Model.SignalOffset.Value,
                                                                      Model.LatchVelocity.Value,
                                                                      Model.SearchVelocity.Value,
                                                                      Model.FinalVelocity.Value,
                                                                      Model.UseIndex.Value, Model.IgnoreLimits.Value,
                                                                      Model.IsShared.Value, Model.Sequence.Value,
                                                                      Model.IsVolatile.Value,
                                                                      Model.SignalGpio, Model.TandemSignalGpio,
                                                                      indexgpio);
                              }, disposables, 250);
        }
    }
}
