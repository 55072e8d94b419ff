/*
 * Edits one EtherCAT master configuration and its slave mappings, shown as a parent node with one
 * child view model per mapping. The four master fields are edited through input view models, and
 * the mappings live in a source list that is bound read-only to Children. A change to the list, a
 * change to a child's model, or a user edit of a master field each rebuilds Model as a new
 * MachineEthercatMasterConfig. That config is built from the current inputs plus every child's
 * Model. When Model changes from outside, activation-scoped subscriptions push its values back
 * into the inputs, and AssignModel rebuilds the children from the new mappings.
 */
namespace Solsarel.Cnc.Configuration.Gui;

using Solsarel.Cnc.Configuration;
using Solsarel.Core.Gui;
using ReactiveUI;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

public class MachineEthercatMasterConfigVm : MachineEditableVmBase<MachineEthercatMasterConfig>, IHierarchicalVm, IDisposable
{
    /// <summary>
    /// Holds the subscriptions that last for the whole life of the view model: the list binding and
    /// both commands. They are released in Dispose.
    /// </summary>
    private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
    /// <summary>
    /// Backing list of child view models. Every item this class adds is a
    /// MachineEthercatSlaveMappingConfigVm, which the rebuild code relies on when it casts.
    /// </summary>
    private readonly DynamicData.SourceList<IHierarchicalVm> mapList_ = new DynamicData.SourceList<IHierarchicalVm>();
    private bool disposed_ = false;
    /// <summary>
    /// Per-item ModelObject watcher. It is kept apart from cleanup_ because it is disposed and
    /// recreated on every resync and on every master field edit.
    /// </summary>
    private IDisposable mapConfigSub_ = null;

    /// <summary>
    /// Index given to the next mapping that AddMap creates. It is recomputed from the children
    /// whenever the list is non-empty; otherwise it keeps its last value, starting at 0.
    /// </summary>
    private int indexCounter_ = 0;

    private string hierarchicalName_ = String.Empty;
    public string HierarchicalName
    {
        get => hierarchicalName_;
        private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
    }

    private readonly ReadOnlyObservableCollection<IHierarchicalVm> mapListRo_;
    public ReadOnlyObservableCollection<IHierarchicalVm> Children => mapListRo_;
    private IHierarchicalVm selectedChild_;
    public IHierarchicalVm SelectedChild
    {
        get => selectedChild_;
        set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
    }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddMap { get; private set; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeleteMap { get; private set; }

    public TitledIntTextBoxVm IndexVm { get; private set; }
    public TitledIntTextBoxVm TimePeriodVm { get; private set; }
    public TitledIntTextBoxVm RefClockSyncCyclesVm { get; private set; }
    public TitledValueVm<string> NameVm { get; private set; }

    public MachineEthercatMasterConfigVm(EditingVmCommonServices services) : base(services)
    {
        Model = MachineEthercatMasterConfig.GetDefaultConfig();

        // Must create the vms before the source list change subscription so that
        // we have a valid list so that the callback will at least contain the
        // previous config values.
        CreateVms();
        SyncMapSourceList(Model.SlaveMaps);

        // Computed once, from the default model; nothing in this class updates it later.
        HierarchicalName = $"Master {Model?.Index.Value ?? 0}";

        // Binds the list to Children on the dispatcher. On each changeset (add, remove or reset)
        // it rebuilds Model from the current master inputs and every child's model.
        mapList_
            .Connect()
            .ObserveOn(SchedulerProvider.Dispatcher)
            .Bind(out mapListRo_)
            .Subscribe(_ =>
            {
                var maps = new List<MachineEthercatSlaveMappingConfig>();
                foreach (var map in mapList_.Items)
                {
                    maps.Add(((MachineEthercatSlaveMappingConfigVm)map).Model);
                }
                Model = new MachineEthercatMasterConfig(IndexVm.UserInput.Value, NameVm.Value, TimePeriodVm.UserInput.Value, RefClockSyncCyclesVm.UserInput.Value, maps);
            })
            .DisposeWith(cleanup_);

        AddMap = ReactiveCommand.Create(() =>
        {
            // The Count check keeps Max away from an empty sequence. For example, children with
            // indexes 0 and 3 set the counter to 4. A child whose ModelObject is not a mapping
            // config counts as 0.
            if (mapList_.Count > 0)
            {
                // Find the child with the largest index, and add one to the index for the index counter.
                indexCounter_ = mapList_.Items.Select(x => (x.ModelObject as MachineEthercatSlaveMappingConfig)?.Index.Value ?? 0).Max() + 1;
            }

            var child = new MachineEthercatSlaveMappingConfigVm(Services);
            // Only the index is chosen here. The other fields are copied from the fresh child's
            // default model and from its optional toggle.
            child.AssignModel(new MachineEthercatSlaveMappingConfig(indexCounter_, child.Model.ReadDomainIndex.Value, child.Model.WriteDomainIndex.Value, child.Model.SlaveId.Value, child.IsOptionalVm.Value));
            mapList_.Add(child);
        }).DisposeWith(cleanup_);

        // Enables DeleteMap only while something is selected.
        var hasSelection = this.WhenAnyValue(x => x.SelectedChild)
            .Select(x => x != null)
            .ObserveOn(SchedulerProvider.Dispatcher);

        DeleteMap = ReactiveCommand.Create(() =>
        {
            // Removing the item fires the list subscription, which rebuilds Model without that
            // mapping.
            mapList_.Remove(selectedChild_ as MachineEthercatSlaveMappingConfigVm);
        }, hasSelection).DisposeWith(cleanup_);

        this.WhenActivated(disposables =>
        {
            // When activated, the configuration might be different than what it
            // already was (different machine config). Make sure we show the
            // correct values.
            UpdateVmsFromConfig(Model);

            // These watchers are tied to this activation, so they stop when the view is
            // deactivated.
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
    /// Pushes a config's values into the master inputs; a null config leaves the inputs as they
    /// are. The children are not touched here, because AssignModel handles them.
    /// </summary>
    private void UpdateVmsFromConfig(MachineEthercatMasterConfig config)
    {
        if (config != null)
        {
            IndexVm.SetValue(config.Index.Value);
            NameVm.Value = config.Name.Value;
            TimePeriodVm.SetValue(config.TimePeriod.Value);
            RefClockSyncCyclesVm.SetValue(config.RefClockSyncCycles.Value);
        }
    }

    /// <summary>
    /// Titles are read from the current Model, so Model must be set before this runs.
    /// RefClockSyncCycles is the only input given int.MinValue rather than 0 as its lower argument.
    /// </summary>
    private void CreateVms()
    {
        IndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.Index.Title), SchedulerProvider, Translator, 0, int.MaxValue);
        NameVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.Name.Title) };
        TimePeriodVm = new TitledIntTextBoxVm(Translator.Translate(Model.TimePeriod.Title), SchedulerProvider, Translator, 0, int.MaxValue);
        RefClockSyncCyclesVm = new TitledIntTextBoxVm(Translator.Translate(Model.RefClockSyncCycles.Title), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
    }

    /// <summary>
    /// Each watcher reacts to a user edit of a master field by reconnecting the per-item
    /// subscription. Because initial values are enabled, the new subscription emits for the
    /// existing children and so rebuilds Model with the edited field.
    /// </summary>
    private void CreateWatchers(CompositeDisposable disposables)
    {
        this.WatchVmValue(SchedulerProvider, x => x.IndexVm.UserInput.Value, (index) =>
        {
            if (index == Model.Index.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            DisconnectMapSub();
            ConnectMapSub();
        }, disposables);
        this.WatchVmValue(SchedulerProvider, x => x.NameVm.Value, (name) =>
        {
            // The input is trimmed before the comparison, so an edit that only adds surrounding
            // spaces does not rebuild Model.
            if (name?.Trim() == Model.Name.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            DisconnectMapSub();
            ConnectMapSub();
        }, disposables);
        this.WatchVmValue(SchedulerProvider, x => x.TimePeriodVm.UserInput.Value, (period) =>
        {
            if (period == Model.TimePeriod.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            DisconnectMapSub();
            ConnectMapSub();
        }, disposables);
        this.WatchVmValue(SchedulerProvider, x => x.RefClockSyncCyclesVm.UserInput.Value, (sync) =>
        {
            if (sync == Model.RefClockSyncCycles.Value)
            {
                // Ignore change that came from the model.
                return;
            }

            DisconnectMapSub();
            ConnectMapSub();
        }, disposables);
    }

    /// <summary>
    /// Unlike the child view model, this one rejects null. The mapping list is rebuilt first, and
    /// its reconnect can emit a Model made from the old inputs. base.AssignModel then replaces that
    /// with the given model before the inputs are refreshed.
    /// </summary>
    public override void AssignModel(MachineEthercatMasterConfig model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        SyncMapSourceList(model.SlaveMaps);

        base.AssignModel(model);
        UpdateVmsFromConfig(model);
    }

    /// <summary>
    /// Disconnecting first keeps the item watcher from firing during the rebuild, and Edit applies
    /// the clear and all the adds as one changeset. Null maps leave the list empty. The reconnect
    /// at the end emits for the new children and rebuilds Model.
    /// </summary>
    private void SyncMapSourceList(IEnumerable<MachineEthercatSlaveMappingConfig> maps)
    {
        DisconnectMapSub();
        mapList_.Edit(inner =>
        {
            inner.Clear();
            if (maps != null)
            {
                foreach (var map in maps)
                {
                    var vm = new MachineEthercatSlaveMappingConfigVm(Services);
                    vm.AssignModel(map);
                    inner.Add(vm);
                }
            }
        });

        ConnectMapSub();
    }

    private void DisconnectMapSub()
    {
        mapConfigSub_?.Dispose();
        mapConfigSub_ = null;
    }

    private void ConnectMapSub()
    {
        // The true argument emits each item's current ModelObject on subscribe. So when children
        // are present, calling this triggers a rebuild at once, not only on later child edits.
        mapConfigSub_ = mapList_.Connect()
            .WhenValueChanged(x => x.ModelObject, true)
            .Subscribe(_ =>
            {
                var maps = new List<MachineEthercatSlaveMappingConfig>();
                foreach (var map in mapList_.Items)
                {
                    maps.Add(((MachineEthercatSlaveMappingConfigVm)map).Model);
                }
                // Same rebuild as the list subscription, but run without switching to the
                // dispatcher.
                Model = new MachineEthercatMasterConfig(IndexVm.UserInput.Value, NameVm.Value, TimePeriodVm.UserInput.Value, RefClockSyncCyclesVm.UserInput.Value, maps);
            });
    }

    #region Dispose

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed_ guard makes repeat calls do nothing. Children are disposed only if they
    /// implement IDisposable, and the item watcher is released before the list it observes.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed_)
        {
            if (disposing)
            {
                DisconnectMapSub();
                foreach (var item in mapList_.Items)
                {
                    if (item is IDisposable disp)
                    {
                        disp.Dispose();
                    }
                }


                cleanup_.Dispose();
                mapList_.Dispose();
            }

            disposed_ = true;
        }
    }

    #endregion
}
