/*
 * Edits one auxiliary input's configuration through per-field editors bound to an immutable
 * MachineAuxInputConfig. While active, each field has its own watcher that compares the edited
 * value with Model and, only when they differ, swaps in a new config with that one value replaced
 * and the rest copied. Every new Model is written back into the fields on the dispatcher, and the
 * equality checks stop that write-back from replacing the model again. The GPIO input is edited by
 * a child MachineGpioConfigVm whose Model is watched like the other fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Linq.Expressions;
using Newtonsoft.Json;
using ReactiveUI;
using Solsarel.Core.Gui;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
  public class MachineAuxInputConfigVm
    : MachineEditableVmBase<MachineAuxInputConfig>
    , IHierarchicalVm
  {
    public TitledIntTextBoxVm UserInputNumVm { get; private set; }
    public MachineGpioConfigVm InputGpioVm { get; private set; }
    public TitledIntTextBoxVm MotionInputNumVm { get; private set; }

    public TitledValueVm<string> NetNameOverrideVm { get; private set; }
    public TitledValueVm<string> DisplayNameVm { get; private set; }

    public TitledValueVm<string> OptionGroupVm { get; private set; }
    public TitledValueVm<string> OptionValueVm { get; private set; }

    #region IHierarchicalVm

    private string hierarchicalName_;
    public string HierarchicalName
    {
      get => hierarchicalName_;
      set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
    }

    public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

    private IHierarchicalVm selectedChild_;
    public IHierarchicalVm SelectedChild
    {
      get => selectedChild_;
      set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
    }

    #endregion

    /// <summary>
    /// Starts from the default config so each editor gets a translated title and initial values
    /// before any model is assigned.
    /// </summary>
    public MachineAuxInputConfigVm(EditingVmCommonServices services)
      : base(services)
    {
      Model = MachineAuxInputConfig.GetDefaultConfig();
      UserInputNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.UserInputNumber.Title), SchedulerProvider, Translator);
      InputGpioVm = new MachineGpioConfigVm(Services);
      MotionInputNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.MotionInputNumber.Title), SchedulerProvider, Translator);
      NetNameOverrideVm = new TitledValueVm<string> { Title = Translator.Translate(Model.NetNameOverride.Title) };
      DisplayNameVm = new TitledValueVm<string> { Title = Translator.Translate(Model.DisplayName.Title) };
      OptionGroupVm = new TitledValueVm<string> { Title = Translator.Translate(Model.OptionGroupProp.Title) };
      OptionValueVm = new TitledValueVm<string> { Title = Translator.Translate(Model.OptionValueProp.Title) };
      UpdateVmsWithConfig(Model);

      this.WhenActivated((CompositeDisposable disposables) =>
      {
        UpdateVmsWithConfig(Model);

        // UpdateVmsWithConfig does not touch the GPIO child, so it is handed the current
        // Model.Input here and in AssignModel.
        if (Model != null)
        {
          InputGpioVm.AssignModel(Model.Input);
        }

        this.WatchVmValue(
          SchedulerProvider,
          x => x.UserInputNumVm.UserInput.Value,
          usernum => {
            // Returning when the number already matches the model stops the write-back from Model
            // into this field from creating another identical config.
            if (usernum == Model.UserInputNumber.Value) return;
            Model = new MachineAuxInputConfig(
              usernum,
              Model.Input,
              Model.MotionInputNumber.Value,
              Model.NetNameOverride.Value,
              Model.DisplayName.Value,
              Model.OptionGroup,
              Model.OptionValue);
          },
          disposables);

        this.WatchVmValue(
          SchedulerProvider,
          x => x.MotionInputNumVm.UserInput.Value,
          motionnum => {
            if (motionnum == Model.MotionInputNumber.Value) return;
            Model = new MachineAuxInputConfig(
              Model.UserInputNumber.Value,
              Model.Input,
              motionnum,
              Model.NetNameOverride.Value,
              Model.DisplayName.Value,
              Model.OptionGroup,
              Model.OptionValue);
          },
          disposables);

        this.WatchVmValue(
          SchedulerProvider,
          x => x.NetNameOverrideVm.Value,
          netname => {
            // Whitespace-only input trims to an empty string, which is then compared and stored as
            // the override.
            var trimmed = netname?.Trim();
            if (trimmed == Model.NetNameOverride.Value) return;
            Model = new MachineAuxInputConfig(
              Model.UserInputNumber.Value,
              Model.Input,
              Model.MotionInputNumber.Value,
              trimmed,
              Model.DisplayName.Value,
              Model.OptionGroup,
              Model.OptionValue);
          },
          disposables);

        // These three fields share ReplaceModel; the value is trimmed first, so "  Left " is
        // stored as "Left".
        this.WatchVmValue(
          SchedulerProvider,
          x => x.DisplayNameVm.Value,
          displayName => ReplaceModel(displayName: displayName?.Trim()),
          disposables);

        this.WatchVmValue(
          SchedulerProvider,
          x => x.OptionGroupVm.Value,
          optionGroup => ReplaceModel(optionGroup: optionGroup?.Trim()),
          disposables);

        this.WatchVmValue(
          SchedulerProvider,
          x => x.OptionValueVm.Value,
          optionValue => ReplaceModel(optionValue: optionValue?.Trim()),
          disposables);

        this.WatchVmValue(
          SchedulerProvider,
          x => x.InputGpioVm.Model,
          ingpio => {
            // Compared by reference, so any new GPIO model object replaces the config even if its
            // contents match.
            if (object.ReferenceEquals(ingpio, Model.Input)) return;
            Model = new MachineAuxInputConfig(
              Model.UserInputNumber.Value,
              ingpio,
              Model.MotionInputNumber.Value,
              Model.NetNameOverride.Value,
              Model.DisplayName.Value,
              Model.OptionGroup,
              Model.OptionValue);
          },
          disposables);

        this.WhenAnyValue(x => x.Model)
          .ObserveOn(SchedulerProvider.Dispatcher)
          .Subscribe(model => UpdateVmsWithConfig(model))
          .DisposeWith(disposables);
      });
    }

    /// <summary>
    /// Rejects null, passes the GPIO part to the child view model, then assigns and fills the
    /// fields from the stored Model.
    /// </summary>
    public override void AssignModel(MachineAuxInputConfig model)
    {
      if (model == null) throw new ArgumentNullException("model");
      InputGpioVm.AssignModel(model.Input);
      base.AssignModel(model);
      UpdateVmsWithConfig(Model);
    }

    /// <summary>
    /// Writes every field except the GPIO child from config; a null config leaves them unchanged.
    /// </summary>
    private void UpdateVmsWithConfig(MachineAuxInputConfig config)
    {
      if (config != null)
      {
        // With no net name override and user input 3 the tree shows "Auxiliary Input User 3"; with
        // override "X4" it shows "Auxiliary Input X4".
        var netname = string.IsNullOrWhiteSpace(config.NetNameOverride.Value) ? $"User {config.UserInputNumber.Value}" : config.NetNameOverride.Value;
        HierarchicalName = $"Auxiliary Input {netname}";
        UserInputNumVm.SetValue(config.UserInputNumber.Value);
        MotionInputNumVm.SetValue(config.MotionInputNumber.Value);
        NetNameOverrideVm.Value = config.NetNameOverride.Value;
        DisplayNameVm.Value = config.DisplayName.Value;
        OptionGroupVm.Value = config.OptionGroup;
        OptionValueVm.Value = config.OptionValue;
      }
    }

    /// <summary>
    /// A null argument keeps the model's current value for that field, so a field cleared to null
    /// keeps its old value, while an empty string is stored.
    /// </summary>
    private void ReplaceModel(string displayName = null, string optionGroup = null, string optionValue = null)
    {
      var newDisplayName = displayName ?? Model.DisplayName.Value;
      var newOptionGroup = optionGroup ?? Model.OptionGroup;
      var newOptionValue = optionValue ?? Model.OptionValue;

      // Leaving when nothing differs keeps the model-to-field write-back from producing endless
      // replacements.
      if (newDisplayName == Model.DisplayName.Value &&
          newOptionGroup == Model.OptionGroup &&
          newOptionValue == Model.OptionValue) return;

      Model = new MachineAuxInputConfig(
        Model.UserInputNumber.Value,
        Model.Input,
        Model.MotionInputNumber.Value,
        Model.NetNameOverride.Value,
        newDisplayName,
        newOptionGroup,
        newOptionValue);
    }
  }
}
