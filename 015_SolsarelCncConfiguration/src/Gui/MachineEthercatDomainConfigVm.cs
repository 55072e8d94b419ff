/*
 * Edits one domain config, made up of an index, update cycles and a name, as a leaf of the
 * hierarchy: it has no children, and its hierarchical name is Domain followed by the name. Field
 * view models are created from the default config's titles. Once activated, watchers turn user
 * edits into a new config, and a subscription to Model writes every model back into the fields on
 * the dispatcher. AssignModel ignores a null model.
 */
using System;
using System.Collections.ObjectModel;
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
  public class MachineEthercatDomainConfigVm : MachineEditableVmBase<MachineEthercatDomainConfig>, IHierarchicalVm
  {
    public string HierarchicalName { get => hierarchicalName_; set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);  }
    /// <summary>
    /// Code walking the tree meets null here rather than an empty collection.
    /// </summary>
    public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

    public IHierarchicalVm SelectedChild { get => selectedChild_; set => this.RaiseAndSetIfChanged(ref selectedChild_, value); }

    public TitledIntTextBoxVm IndexVm { get; private set; }
    public TitledIntTextBoxVm UpdateCyclesVm { get; private set; }
    public TitledValueVm<string> NameVm { get; private set; }

    private string hierarchicalName_;
    private IHierarchicalVm selectedChild_;

    public MachineEthercatDomainConfigVm(EditingVmCommonServices services) : base(services)
    {
      // Set before CreateVms, which reads the field titles from Model.
      Model = MachineEthercatDomainConfig.GetDefaultConfig();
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

    public override void AssignModel(MachineEthercatDomainConfig model)
    {
      if (model != null)
      {
        base.AssignModel(model);
        UpdateVmsFromConfig(Model);
      }
    }

    private void UpdateVmsFromConfig(MachineEthercatDomainConfig config)
    {
      if (config != null)
      {
        // The tree label is refreshed only from the model, so a rename shows up after Model
        // changes and this method runs again; for example, the name io shows as Domain io.
        HierarchicalName = "Domain " + config.Name.Value;
        NameVm.Value = config.Name.Value;
        IndexVm.SetValue(config.Index.Value);
        UpdateCyclesVm.SetValue(config.UpdateCycles.Value);
      }
    }

    private void CreateVms()
    {
      NameVm = new TitledValueVm<string>
      {
        Title = Translator.Translate(Model.Name.Title)
      };
      // Both integer fields accept values from 0 up to int.MaxValue, so negative input is outside
      // the box's range.
      IndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.Index.Title), SchedulerProvider, 
        Translator, 0, int.MaxValue);
      UpdateCyclesVm = new TitledIntTextBoxVm(Translator.Translate(Model.UpdateCycles.Title), SchedulerProvider,
        Translator, 0, int.MaxValue);
    }

    private void CreateWatchers(CompositeDisposable disposables)
    {
      this.WatchVmValue(SchedulerProvider, x => x.NameVm.Value,
        name =>
        {
          // The name is trimmed before it is compared and stored, so surrounding spaces never
          // reach the model.
          var trimmed = name.Trim();
          if (trimmed != Model.Name.Value)
          {
            var fixedIndex = Model.Index.Value;
            var newName = trimmed;
            Model = new MachineEthercatDomainConfig(
              fixedIndex,
              Model.UpdateCycles.Value,
              newName);
          }
        }, disposables, 250);

      this.WatchVmValue(SchedulerProvider, x => x.IndexVm.UserInput.Value,
        index =>
        {
          // Each watcher builds a new config from its own new value plus the other two current
          // model values, so changing one field keeps the others.
          if (index != Model.Index.Value)
          {
            var fixedIndex = index;
            var name = Model.Name.Value;
            Model = new MachineEthercatDomainConfig(
              fixedIndex,
              Model.UpdateCycles.Value,
              name);
          }
        }, disposables, 250);

      this.WatchVmValue(SchedulerProvider, x => x.UpdateCyclesVm.UserInput.Value,
        updateCycles =>
        {
          // Comparing with the model first means values pushed in by UpdateVmsFromConfig do not
          // create another identical config.
          if (updateCycles != Model.UpdateCycles.Value)
          {
            var fixedIndex = Model.Index.Value;
            var name = Model.Name.Value;
            Model = new MachineEthercatDomainConfig(
              fixedIndex,
              updateCycles,
              name);
          }
        }, disposables, 250);
    }
  }
}
