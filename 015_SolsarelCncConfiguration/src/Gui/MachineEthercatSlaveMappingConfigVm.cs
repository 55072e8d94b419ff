/*
 * Edits one slave mapping entry and appears as a leaf in the configuration hierarchy, with no
 * children. Five input view models show the model's fields. After activation, a user edit of any
 * of them replaces Model with a new MachineEthercatSlaveMappingConfig that differs only in that
 * field. Model changes flow back to the inputs through AssignModel and through an
 * activation-scoped Model subscription, and the hierarchy label follows the slave id.
 */
namespace Solsarel.Cnc.Configuration.Gui;

using Solsarel.Cnc.Configuration;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

public class MachineEthercatSlaveMappingConfigVm : MachineEditableVmBase<MachineEthercatSlaveMappingConfig>, IHierarchicalVm
{
    private string hierarchicalName_;
    public string HierarchicalName
    {
        get => hierarchicalName_;
        set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
    }

    /// <summary>
    /// Always null: a mapping has no sub-items in the tree.
    /// </summary>
    public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

    private IHierarchicalVm selectedChild_;
    public IHierarchicalVm SelectedChild
    {
        get => selectedChild_;
        set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
    }

    public TitledIntTextBoxVm IndexVm { get; private set; }
    public TitledIntTextBoxVm ReadDomainIndexVm { get; private set; }
    public TitledIntTextBoxVm WriteDomainIndexVm { get; private set; }
    public TitledValueVm<string> SlaveIdVm { get; private set; }
    public TitledValueVm<bool> IsOptionalVm { get; private set; }

    public MachineEthercatSlaveMappingConfigVm(EditingVmCommonServices services) : base(services)
    {
        Model = MachineEthercatSlaveMappingConfig.GetDefaultConfig();

        CreateVms();

        this.WhenActivated(disposables =>
        {
            // When activated, the configuration might be different than what it
            // already was (different machine config). Make sure we show the
            // correct values.
            UpdateVmsFromConfig(Model);

            CreateWatchers(disposables);

            this.WhenAnyValue(x => x.Model)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(model =>
                {
                    UpdateVmsFromConfig(model);
                })
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// A null model is ignored and the current one kept. Otherwise the inputs and the label are
    /// refreshed right away, without waiting for activation.
    /// </summary>
    public override void AssignModel(MachineEthercatSlaveMappingConfig model)
    {
        if(model == null)
        {
            return;
        }
        base.AssignModel(model);
        UpdateVmsFromConfig(Model);
    }

    /// <summary>
    /// Also sets the label: slave id "3" gives "Slave 3 Mapping". A null id yields "Slave
    /// Mapping", because string concatenation treats null as empty.
    /// </summary>
    private void UpdateVmsFromConfig(MachineEthercatSlaveMappingConfig config)
    {
        if (config != null)
        {
            IsOptionalVm.Value = config.IsOptional.Value;
            SlaveIdVm.Value = config.SlaveId.Value;
            IndexVm.SetValue(config.Index.Value);
            ReadDomainIndexVm.SetValue(config.ReadDomainIndex.Value);
            WriteDomainIndexVm.SetValue(config.WriteDomainIndex.Value);
			HierarchicalName = "Slave " + config.SlaveId.Value + " Mapping";
        }
    }

    /// <summary>
    /// Titles are read from Model, so the default model set in the constructor must exist before
    /// this runs. The three index inputs receive 0 and int.MaxValue as their last arguments.
    /// </summary>
    private void CreateVms()
    {
        SlaveIdVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.SlaveId.Title) };
        IsOptionalVm = new TitledValueVm<bool>() { Title = Translator.Translate(Model.IsOptional.Title) };
        IndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.Index.Title), SchedulerProvider, Translator, 0, int.MaxValue);
        ReadDomainIndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.ReadDomainIndex.Title), SchedulerProvider, Translator, 0, int.MaxValue);
        WriteDomainIndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.WriteDomainIndex.Title), SchedulerProvider, Translator, 0, int.MaxValue);
    }

    /// <summary>
    /// Each watcher builds the new model from the current Model plus the one edited value. Edits to
    /// different fields therefore add up rather than overwrite each other.
    /// </summary>
    private void CreateWatchers(CompositeDisposable disposables)
    {
        this.WatchVmValue(SchedulerProvider, x => x.SlaveIdVm.Value, (name) =>
        {
            // The stored id is the trimmed text, so " 3 " and "3" count as the same value.
            var trimName = name?.Trim();
            if (trimName == Model.SlaveId.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            Model = new MachineEthercatSlaveMappingConfig(Model.Index.Value, Model.ReadDomainIndex.Value, Model.WriteDomainIndex.Value, trimName, Model.IsOptional.Value);
        }, disposables);

        this.WatchVmValue(SchedulerProvider, x => x.IndexVm.UserInput.Value, (index) =>
        {
            if (index == Model.Index.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            Model = new MachineEthercatSlaveMappingConfig(index, Model.ReadDomainIndex.Value, Model.WriteDomainIndex.Value, Model.SlaveId.Value, Model.IsOptional.Value);
        }, disposables);

        this.WatchVmValue(SchedulerProvider, x => x.ReadDomainIndexVm.UserInput.Value, (index) =>
        {
            if (index == Model.ReadDomainIndex.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            Model = new MachineEthercatSlaveMappingConfig(Model.Index.Value, index, Model.WriteDomainIndex.Value, Model.SlaveId.Value, Model.IsOptional.Value);
        }, disposables);

        this.WatchVmValue(SchedulerProvider, x => x.WriteDomainIndexVm.UserInput.Value, (index) =>
        {
            if (index == Model.WriteDomainIndex.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            Model = new MachineEthercatSlaveMappingConfig(Model.Index.Value, Model.ReadDomainIndex.Value, index, Model.SlaveId.Value, Model.IsOptional.Value);
        }, disposables);

        this.WatchVmValue(SchedulerProvider, x => x.IsOptionalVm.Value, (optional) =>
        {
            if (optional == Model.IsOptional.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            Model = new MachineEthercatSlaveMappingConfig(Model.Index.Value, Model.ReadDomainIndex.Value, Model.WriteDomainIndex.Value, Model.SlaveId.Value, optional);
        }, disposables);
    }
}
