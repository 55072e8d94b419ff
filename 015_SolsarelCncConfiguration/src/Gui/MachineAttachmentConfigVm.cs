/*
 * Provides an editable view of one machine attachment's configuration, keeping a set of per-field
 * editor view models and an immutable MachineAttachmentConfig in step in both directions. Edits
 * flow one way: any watched field change, or a change to the assigned probes, runs RebuildModel,
 * which builds a whole new config from every field. Changes flow back the other way: each new
 * Model is pushed into the fields by UpdateVmsWithConfig on the dispatcher. The suppressRebuild_
 * flag, shared by these two paths, stops the push-back from starting rebuilds of its own.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Linq.Expressions;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration.Gui
{
  /// <summary>
  /// ViewModel wrapper around MachineAttachmentConfig for UI editing
  /// </summary>
  public class MachineAttachmentConfigVm
    : MachineEditableVmBase<MachineAttachmentConfig>
    , IHierarchicalVm
    , IDisposable
  {
    private bool disposed_;
    /// <summary>
    /// True only while UpdateVmsWithConfig is writing fields; RebuildModel returns at once while it
    /// is set, so fields filled one at a time never produce a config mixing old and new values.
    /// </summary>
    private bool suppressRebuild_;
    private readonly System.Reactive.Disposables.CompositeDisposable cleanup_ = new System.Reactive.Disposables.CompositeDisposable();

    #region IHierarchicalVm

    private string hierarchicalName_;

    public string HierarchicalName
    {
      get => hierarchicalName_;
      private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
    }

    /// <summary>
    /// Always null, so this node has no children in the hierarchy.
    /// </summary>
    public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

    private IHierarchicalVm selectedChild_;

    public IHierarchicalVm SelectedChild
    {
      get => selectedChild_;
      set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
    }

    #endregion

    public TitledValueVm<string> KeyVm { get; }
    public TitledIntTextBoxVm IndexVm { get; }
    public TitledValueVm<bool> UsesZAxisVm { get; }
    public TitledValueVm<bool> IsSpindleVm { get; }
    public TitledValueVm<string> DisplayNameVm { get; }

    // Defaults
    public TitledDoubleTextBoxVm OnDwellVm { get; }
    public TitledDoubleTextBoxVm OffDwellVm { get; }
    public TitledDoubleTextBoxVm RapidHeightVm { get; }
    public TitledDoubleTextBoxVm OperationalHeightVm { get; }
    public TitledDoubleTextBoxVm FeedRateVm { get; }
    public TitledDoubleTextBoxVm PlungeFeedRateVm { get; }
    public TitledDoubleTextBoxVm TimeoutSecondsVm { get; }

    public LinkSelectionVm Probes { get; } = new LinkSelectionVm();
    

    /// <summary>
    /// Starts from the default config, so every editor has a translated title taken from the
    /// model's property titles and holds real values before any model is assigned.
    /// </summary>
    public MachineAttachmentConfigVm(EditingVmCommonServices services)
      : base(services)
    {
      Model = MachineAttachmentConfig.GetDefaultConfig();
      var d = Model.Defaults;

      KeyVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Key.Title) };
      IndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.Index.Title), SchedulerProvider, Translator);
      UsesZAxisVm = new TitledValueVm<bool> { Title = Translator.Translate(Model.UsesZAxis.Title) };
      IsSpindleVm = new TitledValueVm<bool> { Title = Translator.Translate(Model.IsSpindle.Title) };
      DisplayNameVm = new TitledValueVm<string> { Title = Translator.Translate(Model.DisplayName.Title) };

      OnDwellVm = MakeDouble(d.OnDwell.Title);
      OffDwellVm = MakeDouble(d.OffDwell.Title);
      RapidHeightVm = MakeDouble(d.RapidHeight.Title);
      OperationalHeightVm = MakeDouble(d.OperationalHeight.Title);
      FeedRateVm = MakeDouble(d.FeedRate.Title);
      PlungeFeedRateVm = MakeDouble(d.PlungeFeedRate.Title);
      TimeoutSecondsVm = MakeDouble(d.TimeoutSeconds.Title);

      // This subscription lasts from construction until Dispose, not just while the view is
      // active, so probe changes rebuild the model even when inactive.
      Probes.AssignedChanged += RebuildModel;

      // Filled once here and again on each activation, because Model may have been replaced while
      // the view was inactive.
      UpdateVmsWithConfig(Model);

      this.WhenActivated((CompositeDisposable disposables) =>
      {
        UpdateVmsWithConfig(Model);

        // Each of these field changes triggers a full RebuildModel; none of them edits a single
        // property.
        this.Watch(disposables, x => x.KeyVm.Value);
        this.Watch(disposables, x => x.IndexVm.UserInput.Value);
        this.Watch(disposables, x => x.UsesZAxisVm.Value);
        this.Watch(disposables, x => x.IsSpindleVm.Value);
        this.Watch(disposables, x => x.DisplayNameVm.Value);
        this.Watch(disposables, x => x.OnDwellVm.UserInput.Value);
        this.Watch(disposables, x => x.OffDwellVm.UserInput.Value);
        this.Watch(disposables, x => x.RapidHeightVm.UserInput.Value);
        this.Watch(disposables, x => x.OperationalHeightVm.UserInput.Value);
        this.Watch(disposables, x => x.FeedRateVm.UserInput.Value);
        this.Watch(disposables, x => x.PlungeFeedRateVm.UserInput.Value);
        this.Watch(disposables, x => x.TimeoutSecondsVm.UserInput.Value);

        // Closes the loop: each new Model, including one made by RebuildModel, is written back
        // into the fields on the dispatcher.
        this.WhenAnyValue(x => x.Model)
            .ObserveOn(SchedulerProvider.Dispatcher)
            .Subscribe(UpdateVmsWithConfig)
            .DisposeWith(disposables);
      });
    }

    /// <summary>
    /// The format always shows at least one decimal and at most twelve decimal places, so 2 is
    /// shown as "2.0" and 0.125 as "0.125".
    /// </summary>
    private TitledDoubleTextBoxVm MakeDouble(string title)
    {
      var vm = new TitledDoubleTextBoxVm(Translator.Translate(title), SchedulerProvider, Translator);
      vm.SetValueFormat("0.0###########", 12);
      return vm;
    }

    /// <summary>
    /// The changed value is discarded; RebuildModel reads every field itself.
    /// </summary>
    private void Watch<T>(CompositeDisposable disposables, System.Linq.Expressions.Expression<Func<MachineAttachmentConfigVm, T>> property)
    {
      this.WatchVmValue(SchedulerProvider, property, _ => RebuildModel(), disposables);
    }

    /// <summary>
    /// Builds a new config from the current field values and replaces Model, which in turn fires
    /// the Model watcher set up on activation.
    /// </summary>
    private void RebuildModel()
    {
      if (suppressRebuild_) return;

      // Offset has no editor here, so it is carried over from the current model, or null if the
      // model has no defaults.
      var defaults = new AttachmentDefaultsConfig(
        Model.Defaults?.Offset?.Value,
        OnDwellVm.UserInput.Value,
        OffDwellVm.UserInput.Value,
        RapidHeightVm.UserInput.Value,
        OperationalHeightVm.UserInput.Value,
        FeedRateVm.UserInput.Value,
        PlungeFeedRateVm.UserInput.Value,
        TimeoutSecondsVm.UserInput.Value
      );

      // Key and display name are trimmed, and null becomes an empty string; for example a key of "
      // Z1 " is stored as "Z1".
      Model = new MachineAttachmentConfig(
        key: KeyVm.Value?.Trim() ?? string.Empty,
        index: IndexVm.UserInput.Value,
        usesZAxis: UsesZAxisVm.Value,
        isSpindle: IsSpindleVm.Value,
        displayName: DisplayNameVm.Value?.Trim() ?? string.Empty,
        defaults: defaults,
        probes: Probes.Assigned.Select(k => new MachineConfigRef(k))
      );
    }

    /// <summary>
    /// Rejects null, then fills the fields straight away rather than waiting for the
    /// dispatcher-scheduled Model watcher.
    /// </summary>
    public override void AssignModel(MachineAttachmentConfig model)
    {
      if (model == null) throw new ArgumentNullException(nameof(model));
      base.AssignModel(model);
      UpdateVmsWithConfig(model);
    }

    /// <summary>
    /// Writes every field from config; a null config leaves the fields as they are.
    /// </summary>
    private void UpdateVmsWithConfig(MachineAttachmentConfig config)
    {
      if (config == null) return;

      suppressRebuild_ = true;
      try
      {
        // An empty key shows "New Attachment" in the tree; a key of "Z1" shows "Z1".
        HierarchicalName = string.IsNullOrEmpty(config.Key.Value) ? "New Attachment" : config.Key.Value;

        KeyVm.Value = config.Key.Value;
        IndexVm.SetValue(config.Index.Value);
        UsesZAxisVm.Value = config.UsesZAxis.Value;
        IsSpindleVm.Value = config.IsSpindle.Value;
        DisplayNameVm.Value = config.DisplayName.Value;
        // Tool number is shown as text only and is never read back by RebuildModel.
        ToolNumber = config.ToolNumber.ToString();

        Probes.SetAssigned(config.Probes.Select(r => r.Key.Value));

        // A config without defaults fills the numeric fields from the default defaults config.
        var d = config.Defaults ?? AttachmentDefaultsConfig.GetDefaultConfig();
        OnDwellVm.SetValue(d.OnDwell.Value);
        OffDwellVm.SetValue(d.OffDwell.Value);
        RapidHeightVm.SetValue(d.RapidHeight.Value);
        OperationalHeightVm.SetValue(d.OperationalHeight.Value);
        FeedRateVm.SetValue(d.FeedRate.Value);
        PlungeFeedRateVm.SetValue(d.PlungeFeedRate.Value);
        TimeoutSecondsVm.SetValue(d.TimeoutSeconds.Value);
      }
      finally
      {
        // Cleared in finally so a failing setter cannot leave rebuilds switched off for good.
        suppressRebuild_ = false;
      }
    }

    private string toolNumber_;
    public string ToolNumber
    {
      get => toolNumber_;
      private set => this.RaiseAndSetIfChanged(ref toolNumber_, value);
    }

    public void Dispose()
    {
      if (!disposed_)
      {
        // Removes the handler added in the constructor so Probes no longer holds a reference to
        // this view model.
        Probes.AssignedChanged -= RebuildModel;
        cleanup_.Dispose();
        disposed_ = true;
      }
      GC.SuppressFinalize(this);
    }
  }
}
