/*
 * Edits a single NC file entry: its filename, an override flag and its contents, each held in a
 * titled value. On activation, editing any of the three values rebuilds a new
 * MachineSystemNcFileConfig with the other two copied from Model. Changes to Model flow back into
 * the three values and into HierarchicalName, which always mirrors the filename. The view model is
 * a leaf of the hierarchy: it has no children of its own.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;


namespace Solsarel.Cnc.Configuration.Gui
{
   public class MachineSystemNcFileConfigVm : MachineEditableVmBase<MachineSystemNcFileConfig>, IHierarchicalVm
   {
      private string hierarchicalName_;
      private IHierarchicalVm selectedChild_;

      public string HierarchicalName
      {
         get => hierarchicalName_;
         set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
      }

      /// <summary>
      /// Null rather than an empty collection marks this as a leaf with no children.
      /// </summary>
      public System.Collections.ObjectModel.ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

      public IHierarchicalVm SelectedChild
      {
         get => selectedChild_;
         set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
      }

      public TitledValueVm<string> FilenameVm
      { get; private set; }

      public TitledValueVm<bool> OverrideBaseVm
      { get; private set; }

      public TitledValueVm<string> FileContentsVm
      { get; private set; }

      public MachineSystemNcFileConfigVm(EditingVmCommonServices services)
         : base(services)
      {
         Model = MachineSystemNcFileConfig.GetDefaultConfig();

         // The raw model titles are used here, without passing them through a translator.
         FilenameVm = new TitledValueVm<string> { Title = Model.Filename.Title };
         OverrideBaseVm = new TitledValueVm<bool> { Title = Model.OverrideBase.Title };
         FileContentsVm = new TitledValueVm<string> { Title = Model.FileContents.Title };

         // Fills the values at construction, so a parent can read HierarchicalName and the values
         // before this view model is ever activated.
         UpdateVmsWithConfig(Model);

         this.WhenActivated(disposables =>
         {
            UpdateVmsWithConfig(Model);

            this.WatchVmValue(SchedulerProvider, x => x.FilenameVm.Value, filename =>
            {
               // String != compares by value, so retyping the same filename does not replace
               // Model.
               if (filename != Model.Filename.Value)
               {
                  Model = new MachineSystemNcFileConfig(filename, Model.OverrideBase.Value, Model.FileContents.Value);
               }
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.OverrideBaseVm.Value, over =>
            {
               if (over != Model.OverrideBase.Value)
               {
                  Model = new MachineSystemNcFileConfig(Model.Filename.Value, over, Model.FileContents.Value);
               }
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.FileContentsVm.Value, filecont =>
            {
               if (filecont != Model.FileContents.Value)
               {
                  Model = new MachineSystemNcFileConfig(Model.Filename.Value, Model.OverrideBase.Value, filecont);
               }

            }, disposables);

            this.WhenAnyValue(x => x.Model).
               ObserveOn(SchedulerProvider.Dispatcher).
               Subscribe(model =>
               {
                  UpdateVmsWithConfig(model);
               }).DisposeWith(disposables);
         });
      }

      /// <summary>
      /// Unlike a silent ignore, a null model throws here. A parent must pass a real config.
      /// </summary>
      public override void AssignModel(MachineSystemNcFileConfig model)
      {
         if (model == null)
         {
            throw new ArgumentNullException(nameof(model));
         }

         base.AssignModel(model);
         UpdateVmsWithConfig(Model);
      }

      private void UpdateVmsWithConfig(MachineSystemNcFileConfig config)
      {
         if (config != null)
         {
            // The tree label tracks the filename, so renaming the file relabels its node.
            HierarchicalName = config.Filename.Value;
            FilenameVm.Value = config.Filename.Value;
            OverrideBaseVm.Value = config.OverrideBase.Value;
            FileContentsVm.Value = config.FileContents.Value;
         }
      }

   }
}
