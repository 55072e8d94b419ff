/*
 * Presents a MachineEthercatConfig as a list of master child view models. Each master model
 * becomes a MachineEthercatMasterConfigVm kept in a DynamicData source list, and the parent Model
 * is rebuilt from the children's models whenever the list changes or a child's ModelObject
 * changes. The list is bound on the dispatcher to a read-only collection exposed as Children, and
 * HierarchicalName shows the config title followed by the child count. The constructor and
 * AssignModel both rebuild the children through SyncMasterSourceList, while two commands add a
 * master with the next free index or remove the selected one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;
using DynamicData;
using System.Reactive;

namespace Solsarel.Cnc.Configuration.Gui
{
  public class MachineEthercatConfigVm : MachineEditableVmBase<MachineEthercatConfig>, IHierarchicalVm, IDisposable
  {
    private bool disposed_;
    public string HierarchicalName { get => hierarchicalName_; private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);  }
    public ReadOnlyObservableCollection<IHierarchicalVm> Children => masterListRo_;

    public IHierarchicalVm SelectedChild { get => selectedChild_; set => this.RaiseAndSetIfChanged(ref selectedChild_, value); }

    public ReactiveCommand<Unit, Unit> AddMaster { get; private set; }
    public ReactiveCommand<Unit, Unit> DeleteMaster { get; private set; }

    private IDisposable masterConfigSub_;

    /// <summary>
    /// Owns the list binding and both commands; it is disposed only after the children are.
    /// </summary>
    private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
    private readonly SourceList<IHierarchicalVm> masterList_ = new SourceList<IHierarchicalVm>();
    /// <summary>
    /// Index for the next added master; it stays 0 until AddMaster runs on a non-empty list, after
    /// which it is the highest index plus one.
    /// </summary>
    private int indexCounter_;
    private string hierarchicalName_;
    private readonly ReadOnlyObservableCollection<IHierarchicalVm> masterListRo_;
    private IHierarchicalVm selectedChild_;

    public MachineEthercatConfigVm(EditingVmCommonServices services) : base(services)
    {
      Model = MachineEthercatConfig.GetDefaultConfig();

      // The list is filled before the binding below connects; Connect then replays the items
      // already present, so Model is rebuilt from them once on the dispatcher.
      SyncMasterSourceList(Model.Masters);
      HierarchicalName = Model?.ComponentConfigTitle + $" ({masterList_.Count})";

      masterList_.Connect()
      .ObserveOn(SchedulerProvider.Dispatcher)
      .Bind(out masterListRo_)
      .Subscribe(_ =>
      {
        var list = new List<MachineEthercatMasterConfig>();
        // The explicit cast means the list may only hold MachineEthercatMasterConfigVm items; any
        // other item throws InvalidCastException here.
        foreach (MachineEthercatMasterConfigVm node in masterList_.Items)
        {
          list.Add(node.Model);
        }

        // Model is replaced with a new config rather than mutated, so observers of Model see every
        // list edit.
        Model = new MachineEthercatConfig(list);
        HierarchicalName = Model?.ComponentConfigTitle + $" ({masterList_.Count})";
      })
      .DisposeWith(cleanup_);

      AddMaster = ReactiveCommand.Create(() =>
      {
        if (masterList_.Count > 0)
        {
          // Example: children with indices 0, 3 and 1 give 4, and a child whose ModelObject is not
          // a master config counts as 0. On an empty list the previous counter is reused.
          indexCounter_ = masterList_.Items.Select(x => (x.ModelObject as MachineEthercatMasterConfig)?.Index.Value ?? 0).Max() + 1;
        }

        // The fresh child supplies its default time period, sync cycles and slave maps. Only the
        // index and the name are new, and the name is m followed by the index, e.g. m4.
        var axisVm = new MachineEthercatMasterConfigVm(Services);
        axisVm.AssignModel(new MachineEthercatMasterConfig(
          indexCounter_,
          $"m{indexCounter_}",
          axisVm.Model.TimePeriod.Value,
          axisVm.Model.RefClockSyncCycles.Value,
          axisVm.Model.SlaveMaps));

        masterList_.Add(axisVm);
      })
      .DisposeWith(cleanup_);

      // Gates DeleteMaster, so it can execute only while some child is selected.
      var parentMachineSelected = this.WhenAnyValue(x => x.SelectedChild)
        .Select(x => x != null).ObserveOn(SchedulerProvider.Dispatcher);

      DeleteMaster = ReactiveCommand.Create(() =>
      {
        // After removal, the binding subscription rebuilds Model and the count shown in
        // HierarchicalName.
        masterList_.Remove(selectedChild_ as MachineEthercatMasterConfigVm);
      }, parentMachineSelected)
      .DisposeWith(cleanup_);
    }

    public override void AssignModel(MachineEthercatConfig model)
    {
      if (model == null)
      {
        throw new ArgumentNullException(nameof(model));
      }

      // The children are rebuilt before base.AssignModel stores the model, and the list binding
      // then replaces Model again with a config assembled from the new children.
      SyncMasterSourceList(model.Masters);
      base.AssignModel(model);
    }

    private void SyncMasterSourceList(IEnumerable<MachineEthercatMasterConfig> masters)
    {
      // The watcher is detached first so that clearing and refilling cannot rebuild Model from a
      // half-filled list. Edit applies the whole refill as one change set.
      DisconnectMasterSub();
      masterList_.Edit(inner =>
      {
        inner.Clear();
        if (masters != null)
        {
          foreach (MachineEthercatMasterConfig axis in masters)
          {
            var vm = new MachineEthercatMasterConfigVm(Services);
            vm.AssignModel(axis);
            inner.Add(vm);
          }
        }
      });
      ConnectMasterSub();
    }

    private void DisconnectMasterSub()
    {
      masterConfigSub_?.Dispose();
      masterConfigSub_ = null;
    }

    private void ConnectMasterSub()
    {
      // The true argument also reports each child's current value on connect, so Model is rebuilt
      // once the full list is in place. Unlike the binding, this watcher leaves HierarchicalName
      // unchanged.
      masterConfigSub_ = masterList_.Connect().WhenValueChanged(x => x.ModelObject, true)
        .Subscribe(_ =>
        {
          var list = new List<MachineEthercatMasterConfig>();
          foreach (MachineEthercatMasterConfigVm node in masterList_.Items)
          {
            list.Add(node.Model);
          }

          Model = new MachineEthercatConfig(list);
        });
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposed_)
      {
        if (disposing)
        {
          // The subscriptions on the list and the children go first, and the source list itself is
          // disposed last.
          DisconnectMasterSub();
          foreach (IDisposable node in masterList_.Items.OfType<IDisposable>())
          {
            node.Dispose();
          }
          cleanup_.Dispose();
          masterList_.Dispose();
        }
        disposed_ = true;
      }
    }
  }
}
