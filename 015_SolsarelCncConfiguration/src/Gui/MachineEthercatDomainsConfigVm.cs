/*
 * Presents a MachineEthercatDomainsConfig as a list of domain child view models held in a
 * DynamicData source list. Each domain model gets a MachineEthercatDomainConfigVm, and Model is
 * reassembled from the children's models after any list change or any change to a child's
 * ModelObject. The list is bound on the dispatcher to the read-only Children collection, and
 * HierarchicalName is the config title followed by the child count in parentheses. Rebuilding from
 * a model goes through SyncDomainsSourceList, and commands append a domain with the next index or
 * remove the selected one.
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
  public class MachineEthercatDomainsConfigVm : MachineEditableVmBase<MachineEthercatDomainsConfig>, IHierarchicalVm, IDisposable
  {
    private bool disposed_;
    public string HierarchicalName { get => hierarchicalName_; private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);  }
    public ReadOnlyObservableCollection<IHierarchicalVm> Children => domainsListRo_;

    public IHierarchicalVm SelectedChild { get => selectedChild_; set => this.RaiseAndSetIfChanged(ref selectedChild_, value); }

    public ReactiveCommand<Unit, Unit> AddDomain { get; private set; }
    public ReactiveCommand<Unit, Unit> DeleteDomain { get; private set; }

    private IDisposable domainsConfigSub_;

    /// <summary>
    /// Owns the list binding and both commands, and is disposed after the children.
    /// </summary>
    private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
    private readonly SourceList<IHierarchicalVm> domainsList_ = new SourceList<IHierarchicalVm>();
    /// <summary>
    /// Stays 0 while the list is empty; otherwise AddDomain sets it to the largest child index plus
    /// one before creating a child.
    /// </summary>
    private int indexCounter_;
    private string hierarchicalName_;
    private readonly ReadOnlyObservableCollection<IHierarchicalVm> domainsListRo_;
    private IHierarchicalVm selectedChild_;

    public MachineEthercatDomainsConfigVm(EditingVmCommonServices services) : base(services)
    {
      Model = MachineEthercatDomainsConfig.GetDefaultConfig();

      // Filling the list before the binding connects means Connect replays these children as its
      // first change set.
      SyncDomainsSourceList(Model.Domains);
      HierarchicalName = Model?.ComponentConfigTitle + $" ({domainsList_.Count})";

      domainsList_.Connect()
      .ObserveOn(SchedulerProvider.Dispatcher)
      .Bind(out domainsListRo_)
      .Subscribe(_ =>
      {
        var list = new List<MachineEthercatDomainConfig>();
        // The cast requires every item to be a MachineEthercatDomainConfigVm; any other item
        // throws InvalidCastException.
        foreach (MachineEthercatDomainConfigVm node in domainsList_.Items)
        {
          list.Add(node.Model);
        }

        Model = new MachineEthercatDomainsConfig(list);
        // Only this subscription updates the count in the name; the child watcher leaves it
        // unchanged.
        HierarchicalName = Model?.ComponentConfigTitle + $" ({domainsList_.Count})";
      })
      .DisposeWith(cleanup_);

      AddDomain = ReactiveCommand.Create(() =>
      {
        if (domainsList_.Count > 0)
        {
          // Example: indices 2, 0 and 5 give 6, and a child without a domain config counts as 0.
          // On an empty list the last counter value is kept.
          indexCounter_ = domainsList_.Items.Select(x => (x.ModelObject as MachineEthercatDomainConfig)?.Index.Value ?? 0).Max() + 1;
        }

        // The new child keeps its default update cycles and name and only receives the index, so
        // several added domains share the default name.
        var axisVm = new MachineEthercatDomainConfigVm(Services);
        axisVm.AssignModel(new MachineEthercatDomainConfig(
          indexCounter_,
          axisVm.Model.UpdateCycles.Value,
          axisVm.Model.Name.Value));
        
        domainsList_.Add(axisVm);
      })
      .DisposeWith(cleanup_);

      // Gates DeleteDomain, so it is enabled only while a child is selected.
      var parentMachineSelected = this.WhenAnyValue(x => x.SelectedChild)
        .Select(x => x != null).ObserveOn(SchedulerProvider.Dispatcher);

      DeleteDomain = ReactiveCommand.Create(() =>
      {
        // Removing the child triggers the binding, which rebuilds Model and the count in the name.
        domainsList_.Remove(selectedChild_ as MachineEthercatDomainConfigVm);
      }, parentMachineSelected)
      .DisposeWith(cleanup_);
    }

    public override void AssignModel(MachineEthercatDomainsConfig model)
    {
      if (model == null)
      {
        throw new ArgumentNullException(nameof(model));
      }

      // The children are rebuilt before the base stores the model, and the binding later replaces
      // Model with a config built from those children.
      SyncDomainsSourceList(model.Domains);
      base.AssignModel(model);
    }

    private void SyncDomainsSourceList(IEnumerable<MachineEthercatDomainConfig> domains)
    {
      // Detaching first keeps the child watcher from rebuilding Model while the list is empty or
      // partly filled; Edit delivers the refill as one change set.
      DisconnectDomainSub();
      domainsList_.Edit(inner =>
      {
        inner.Clear();
        if (domains != null)
        {
          foreach (MachineEthercatDomainConfig axis in domains)
          {
            var vm = new MachineEthercatDomainConfigVm(Services);
            vm.AssignModel(axis);
            inner.Add(vm);
          }
        }
      });
      ConnectDomainSub();
    }

    private void DisconnectDomainSub()
    {
      domainsConfigSub_?.Dispose();
      domainsConfigSub_ = null;
    }

    private void ConnectDomainSub()
    {
      // The true argument reports each child's current ModelObject on subscribe, so Model is
      // rebuilt from the full list right after reconnecting.
      domainsConfigSub_ = domainsList_.Connect().WhenValueChanged(x => x.ModelObject, true)
        .Subscribe(_ =>
        {
          var list = new List<MachineEthercatDomainConfig>();
          foreach (MachineEthercatDomainConfigVm node in domainsList_.Items)
          {
            list.Add(node.Model);
          }

          Model = new MachineEthercatDomainsConfig(list);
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
          // The watcher is disposed before the children, and the source list is disposed only
          // after its binding in cleanup_ is gone.
          DisconnectDomainSub();
          foreach (IDisposable node in domainsList_.Items.OfType<IDisposable>())
          {
            node.Dispose();
          }
          cleanup_.Dispose();
          domainsList_.Dispose();
        }
        disposed_ = true;
      }
    }
  }
}
