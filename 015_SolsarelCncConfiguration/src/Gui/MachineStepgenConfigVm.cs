/*
 * Edits one step-generator configuration through bounded numeric text boxes and two GPIO
 * sub-editors. The constructor installs a default config and builds every child view model from
 * it. On activation the boxes are filled from Model, the GPIO editors get their sub-configs, and
 * one watcher per field starts. Each watcher builds a whole new MachineStepgenConfig when its
 * input differs from Model, copying the other nine fields. A Model subscription then pushes the
 * new config back into the boxes on the dispatcher.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
   public class MachineStepgenConfigVm : MachineEditableVmBase<MachineStepgenConfig>
   {
      public TitledIntTextBoxVm IndexVm
      { get; private set; }

      public TitledIntTextBoxVm DirSetupTimeNsVm
      { get; private set; }

      public TitledIntTextBoxVm DirHoldTimeNsVm
      { get; private set; }

      public TitledIntTextBoxVm StepSpaceTimeNsVm
      { get; private set; }

      public TitledIntTextBoxVm StepLengthTimeNsVm
      { get; private set; }

      public TitledDoubleTextBoxVm StepScaleVm
      { get; private set; }

      public TitledDoubleTextBoxVm StepGenMaxVelocityVm
      { get; private set; }

      public TitledDoubleTextBoxVm StepGenMaxAccelerationVm
      { get; private set; }

      public MachineGpioConfigVm DirGpioVm
      { get; private set; }

      public MachineGpioConfigVm StepGpioVm
      { get; private set; }

      public MachineStepgenConfigVm(EditingVmCommonServices services)
         : base(services)
      {
         // Must run before CreateVms, which reads each box's title from Model.
         Model = MachineStepgenConfig.GetDefaultConfig();
         CreateVms();

         this.WhenActivated(disposables =>
         {
            // Fills the boxes before the watchers start, so the boxes show the current config
            // rather than their constructed state.
            UpdateVmsFromConfig(Model);

            // The GPIO editors are only given sub-configs when Model exists, because
            // Model.StepGpio and Model.DirGpio are dereferenced here.
            if (Model != null)
            {
               StepGpioVm.AssignModel(Model.StepGpio);
               DirGpioVm.AssignModel(Model.DirGpio);
            }

            // The watchers are tied to this activation's disposables, so they stop on deactivation
            // and are created again on the next activation.
            CreateWatchers(disposables);

            // WhenAnyValue emits the current Model at once and then on each replacement, including
            // replacements made by the watchers. Each emission refreshes all eight boxes,
            // marshalled to the dispatcher.
            this.WhenAnyValue(x => x.Model).
               ObserveOn(SchedulerProvider.Dispatcher).
               Subscribe(model =>
               {
                  UpdateVmsFromConfig(model);
               }).DisposeWith(disposables);
         });
      }

      /// <summary>
      /// A null model is ignored silently, so the current config stays in place. The GPIO editors
      /// take their sub-configs first, then the base stores the model, and finally the boxes are
      /// refreshed from the stored Model.
      /// </summary>
      public override void AssignModel(MachineStepgenConfig model)
      {
         if (model != null)
         {
            DirGpioVm.AssignModel(model.DirGpio);
            StepGpioVm.AssignModel(model.StepGpio);
            base.AssignModel(model);
            UpdateVmsFromConfig(Model);
         }
      }

      /// <summary>
      /// Covers only the eight scalar boxes. The GPIO editors are updated through their own
      /// AssignModel calls, and a null config leaves every box unchanged.
      /// </summary>
      private void UpdateVmsFromConfig(MachineStepgenConfig config)
      {
         if (config != null)
         {
            IndexVm.SetValue(config.Index.Value);
            DirSetupTimeNsVm.SetValue(config.DirSetupTimeNs.Value);
            DirHoldTimeNsVm.SetValue(config.DirHoldTimeNs.Value);
            StepSpaceTimeNsVm.SetValue(config.StepSpaceTimeNs.Value);
            StepLengthTimeNsVm.SetValue(config.StepLengthTimeNs.Value);
            StepScaleVm.SetValue(config.StepScale.Value);
            StepGenMaxVelocityVm.SetValue(config.StepGenMaxVelocity.Value);
            StepGenMaxAccelerationVm.SetValue(config.StepGenMaxAcceleration.Value);
         }
      }

      private void CreateVms()
      {
         // Index is limited to 0..255 by byte.MaxValue. The timing boxes that follow allow
         // 0..int.MaxValue, so none of them accepts negative input.
         IndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.Index.Title), SchedulerProvider, Translator, 0, byte.MaxValue);
         DirSetupTimeNsVm = new TitledIntTextBoxVm(Translator.Translate(Model.DirSetupTimeNs.Title), SchedulerProvider, Translator, 0, int.MaxValue);
         DirHoldTimeNsVm = new TitledIntTextBoxVm(Translator.Translate(Model.DirHoldTimeNs.Title), SchedulerProvider, Translator, 0, int.MaxValue);
         StepSpaceTimeNsVm = new TitledIntTextBoxVm(Translator.Translate(Model.StepSpaceTimeNs.Title), SchedulerProvider, Translator, 0, int.MaxValue);
         StepLengthTimeNsVm = new TitledIntTextBoxVm(Translator.Translate(Model.StepLengthTimeNs.Title), SchedulerProvider, Translator, 0, int.MaxValue);

         StepScaleVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.StepScale.Title), SchedulerProvider, Translator, 0, double.MaxValue);
         // In .NET custom format terms, this shows at least one integer digit and one decimal, up
         // to 12 decimals. For example, 200 shows as "200.0" and 0.00125 as "0.00125".
         StepScaleVm.SetValueFormat("0.0###########", 12);

         StepGenMaxVelocityVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.StepGenMaxVelocity.Title), SchedulerProvider, Translator, 0, double.MaxValue);
         StepGenMaxVelocityVm.SetValueFormat("0.0###########", 12);

         StepGenMaxAccelerationVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.StepGenMaxAcceleration.Title), SchedulerProvider, Translator, 0, double.MaxValue);
         StepGenMaxAccelerationVm.SetValueFormat("0.0###########", 12);

         // Both GPIO editors share this view model's services. Their own model changes are picked
         // up by the DirGpioVm.Model and StepGpioVm.Model watchers below.
         StepGpioVm = new MachineGpioConfigVm(Services);
         DirGpioVm = new MachineGpioConfigVm(Services);
      }

      private void CreateWatchers(CompositeDisposable disposables)
      {
         // Whenever a watcher builds a new config, the constructor arguments are in this order:
         // index, max velocity, max acceleration, dir GPIO, dir setup, dir hold, step GPIO, step
         // length, step space, step scale. This order is not the order of the properties, so
         // misplacing an argument silently swaps two settings.
         this.WatchVmValue(SchedulerProvider, x => x.IndexVm.UserInput.Value, index =>
         {
            // Integers are compared exactly. An input equal to the stored value leaves Model
            // alone, so the refresh through UpdateVmsFromConfig does not produce yet another
            // config.
            if (index != Model.Index.Value)
            {
               Model = new MachineStepgenConfig(index, Model.StepGenMaxVelocity.Value,
                  Model.StepGenMaxAcceleration.Value, Model.DirGpio, Model.DirSetupTimeNs.Value,
                  Model.DirHoldTimeNs.Value, Model.StepGpio, Model.StepLengthTimeNs.Value,
                  Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         this.WatchVmValue(SchedulerProvider, x => x.StepGenMaxVelocityVm.UserInput.Value, sgmaxv =>
         {
            // Doubles are compared within the box's ScaledVariance rather than exactly. A tiny
            // round-off from parsing or formatting the text therefore does not count as an edit
            // that replaces Model.
            if (!DoubleExtensions.IsEqual(sgmaxv, Model.StepGenMaxVelocity.Value, StepGenMaxVelocityVm.ScaledVariance))
            {
               Model = new MachineStepgenConfig(Model.Index.Value, sgmaxv, Model.StepGenMaxAcceleration.Value,
                  Model.DirGpio, Model.DirSetupTimeNs.Value, Model.DirHoldTimeNs.Value, Model.StepGpio,
                  Model.StepLengthTimeNs.Value, Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         this.WatchVmValue(SchedulerProvider, x => x.StepGenMaxAccelerationVm.UserInput.Value, sgmaxa =>
         {
            // Same tolerance rule as velocity, applied to the acceleration box and its own
            // ScaledVariance.
            if (!DoubleExtensions.IsEqual(sgmaxa, Model.StepGenMaxAcceleration.Value, StepGenMaxAccelerationVm.ScaledVariance))
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, sgmaxa,
                  Model.DirGpio, Model.DirSetupTimeNs.Value, Model.DirHoldTimeNs.Value, Model.StepGpio,
                  Model.StepLengthTimeNs.Value, Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         this.WatchVmValue(SchedulerProvider, x => x.StepScaleVm.UserInput.Value, stepscale =>
         {
            // Step scale uses the same tolerance comparison, against StepScaleVm's ScaledVariance.
            if (!DoubleExtensions.IsEqual(stepscale, Model.StepScale.Value, StepScaleVm.ScaledVariance))
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, Model.StepGenMaxAcceleration.Value,
                  Model.DirGpio, Model.DirSetupTimeNs.Value, Model.DirHoldTimeNs.Value, Model.StepGpio,
                  Model.StepLengthTimeNs.Value, Model.StepSpaceTimeNs.Value, stepscale);
            }
         }, disposables);

         // Watches the GPIO editor's Model rather than a text value, so any config object that
         // editor publishes can replace the dir GPIO entry.
         this.WatchVmValue(SchedulerProvider, x => x.DirGpioVm.Model, dirgpio =>
         {
            // Uses the != operator on the GPIO config objects. Passing the same object back leaves
            // Model unchanged.
            if (dirgpio != Model.DirGpio)
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, Model.StepGenMaxAcceleration.Value,
                  dirgpio, Model.DirSetupTimeNs.Value, Model.DirHoldTimeNs.Value, Model.StepGpio,
                  Model.StepLengthTimeNs.Value, Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         this.WatchVmValue(SchedulerProvider, x => x.StepGpioVm.Model, stepgpio =>
         {
            if (stepgpio != Model.StepGpio)
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, Model.StepGenMaxAcceleration.Value,
                  Model.DirGpio, Model.DirSetupTimeNs.Value, Model.DirHoldTimeNs.Value, stepgpio,
                  Model.StepLengthTimeNs.Value, Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         // The nanosecond timing watchers below compare integers exactly, like Index. Each one
         // replaces only its own argument position.
         this.WatchVmValue(SchedulerProvider, x => x.DirSetupTimeNsVm.UserInput.Value, dirsetupns =>
         {
            if (dirsetupns != Model.DirSetupTimeNs.Value)
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, Model.StepGenMaxAcceleration.Value,
                  Model.DirGpio, dirsetupns, Model.DirHoldTimeNs.Value, Model.StepGpio,
                  Model.StepLengthTimeNs.Value, Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         this.WatchVmValue(SchedulerProvider, x => x.DirHoldTimeNsVm.UserInput.Value, dirholdns =>
         {
            if (dirholdns != Model.DirHoldTimeNs.Value)
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, Model.StepGenMaxAcceleration.Value,
                  Model.DirGpio, Model.DirSetupTimeNs.Value, dirholdns, Model.StepGpio,
                  Model.StepLengthTimeNs.Value, Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         this.WatchVmValue(SchedulerProvider, x => x.StepLengthTimeNsVm.UserInput.Value, steplengthns =>
         {
            // Step length sits in the eighth argument position, before step space.
            if (steplengthns != Model.StepLengthTimeNs.Value)
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, Model.StepGenMaxAcceleration.Value,
                  Model.DirGpio, Model.DirSetupTimeNs.Value, Model.DirHoldTimeNs.Value, Model.StepGpio,
                  steplengthns, Model.StepSpaceTimeNs.Value, Model.StepScale.Value);
            }
         }, disposables);

         this.WatchVmValue(SchedulerProvider, x => x.StepSpaceTimeNsVm.UserInput.Value, stepspacens =>
         {
            // Step space sits in the ninth argument position, just before step scale.
            if (stepspacens != Model.StepSpaceTimeNs.Value)
            {
               Model = new MachineStepgenConfig(Model.Index.Value, Model.StepGenMaxVelocity.Value, Model.StepGenMaxAcceleration.Value,
                  Model.DirGpio, Model.DirSetupTimeNs.Value, Model.DirHoldTimeNs.Value, Model.StepGpio,
                  Model.StepLengthTimeNs.Value, stepspacens, Model.StepScale.Value);
            }
         }, disposables);
      }

   }
}
