/*
 * Edits a DC config through three field view models: a bounded integer text box for the
 * assign-activate word and two string fields for the Sync0 cycles and shift. Once activated, each
 * field is watched with 250 passed to WatchVmValue. When a field's value differs from the model,
 * Model is replaced with a new config that copies the other two values. Any change to Model is
 * written back into the fields on the dispatcher.
 */
using System;
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
  public class MachineEthercatDcConfigVm : MachineEditableVmBase<MachineEthercatDcConfig>
  {
    public TitledIntTextBoxVm AssignActivateWordVm { get; private set; }
    public TitledValueVm<string> Sync0CyclesVm { get; private set; }
    public TitledValueVm<string> Sync0ShiftVm { get; private set; }

    public MachineEthercatDcConfigVm(EditingVmCommonServices services) : base(services)
    {
      // Model must be set before CreateVms, because CreateVms reads the field titles from it.
      Model = MachineEthercatDcConfig.GetDefaultConfig();
      CreateVms();

      this.WhenActivated(disposables =>
      {
        UpdateVmsFromConfig(Model);
        CreateWatchers(disposables);
        this.WhenAnyValue(x => x.Model).ObserveOn(SchedulerProvider.Dispatcher)
        .Subscribe(model =>
        {
          UpdateVmsFromConfig(model);
        })
        .DisposeWith(disposables);
      });
    }

    public override void AssignModel(MachineEthercatDcConfig model)
    {
      // A null model is ignored without error, whereas the list view models throw on null.
      if (model != null)
      {
        base.AssignModel(model);
        UpdateVmsFromConfig(Model);
      }
    }

    private void UpdateVmsFromConfig(MachineEthercatDcConfig config)
    {
      if (config != null)
      {
        // The integer box is written through SetValue, and user edits to it are read back from
        // UserInput.Value.
        AssignActivateWordVm.SetValue(config.AssignActivateWord.Value);
        Sync0CyclesVm.Value = config.Sync0Cycles.Value;
        Sync0ShiftVm.Value = config.Sync0Shift.Value;
      }
    }

    private void CreateVms()
    {
      // The accepted range 0 to 0xffff is 0 to 65535, the span of a 16-bit word.
      AssignActivateWordVm = new TitledIntTextBoxVm(Translator.Translate(Model.AssignActivateWord.Title), SchedulerProvider,
        Translator, 0, 0xffff);
      Sync0CyclesVm = new TitledValueVm<string>
      {
        Title = Translator.Translate(Model.Sync0Cycles.Title)
      };
      Sync0ShiftVm = new TitledValueVm<string>
      {
        Title = Translator.Translate(Model.Sync0Shift.Title)
      };
    }

    private void CreateWatchers(CompositeDisposable disposables)
    {
      this.WatchVmValue(SchedulerProvider, x => x.AssignActivateWordVm.UserInput.Value,
        word =>
        {
          // Comparing with the model first stops a value that UpdateVmsFromConfig just wrote from
          // producing another identical config.
          if (word != Model.AssignActivateWord.Value)
          {
            Model = new MachineEthercatDcConfig(
              word,
              Model.Sync0Cycles.Value,
              Model.Sync0Shift.Value);
          }
        }, disposables, 250);

      this.WatchVmValue(SchedulerProvider, x => x.Sync0CyclesVm.Value,
        cycles =>
        {
          // Trimming happens before the comparison, so ' 5 ' and '5' count as equal, and only the
          // trimmed text is stored.
          var trimmed = cycles.Trim();
          if (trimmed != Model.Sync0Cycles.Value)
          {
            Model = new MachineEthercatDcConfig(
              Model.AssignActivateWord.Value,
              trimmed,
              Model.Sync0Shift.Value);
          }
        }, disposables, 250);

      this.WatchVmValue(SchedulerProvider, x => x.Sync0ShiftVm.Value,
        shift =>
        {
          var trimmed = shift.Trim();
          // The field is trimmed and compared exactly as the cycles field is, and the other two
          // values are copied from the current Model.
          if (trimmed != Model.Sync0Shift.Value)
          {
            Model = new MachineEthercatDcConfig(
              Model.AssignActivateWord.Value,
              Model.Sync0Cycles.Value,
              trimmed);
          }
        }, disposables, 250);
    }
  }
}
