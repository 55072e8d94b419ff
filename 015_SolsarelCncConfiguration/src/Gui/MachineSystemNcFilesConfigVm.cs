/*
 * Manages a list of NC file editors held in a DynamicData SourceList. The list is exposed as the
 * read-only bound Children collection. Model is rebuilt from the children's models on two paths:
 * whenever the list itself changes, and whenever any child's ModelObject changes. AddFile appends
 * a default entry, and DeleteFile removes the selected one. AssignModel replaces every child, and
 * Dispose tears down the watcher, the children and the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using DynamicData;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
   public class MachineSystemNcFilesConfigVm : MachineEditableVmBase<MachineSystemNcFilesConfig>, IHierarchicalVm, IDisposable
   {
      private bool disposed_;
      private IDisposable ncFilesConfigSub_;
      private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
      private readonly SourceList<IHierarchicalVm> filesList_ = new SourceList<IHierarchicalVm>();

      private string hierarchicalName_;
      private readonly ReadOnlyObservableCollection<IHierarchicalVm> filesListRo_;
      private IHierarchicalVm selectedChild_;

      public string HierarchicalName
      {
         get => hierarchicalName_;
         private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
      }

      public ReadOnlyObservableCollection<IHierarchicalVm> Children => filesListRo_;

      public IHierarchicalVm SelectedChild
      {
         get => selectedChild_;
         set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
      }

      public ReactiveCommand<Unit,Unit> AddFile
      { get; private set; }

      public ReactiveCommand<Unit,Unit> DeleteFile
      { get; private set; }

      public MachineSystemNcFilesConfigVm(EditingVmCommonServices services)
         : base(services)
      {
         Model = MachineSystemNcFilesConfig.GetDefaultConfig();

         SyncOutputsSourceList(Model.Files);
         // Shows the title followed by the count; with three files this reads as the title plus "
         // (3)".
         HierarchicalName = Model?.ComponentConfigTitle + string.Format(" ({0})",  filesList_.Count);

         // The bound collection and the Model rebuild are marshalled to the dispatcher. The
         // subscription lives in cleanup_ for the lifetime of the object.
         filesList_.Connect().
            ObserveOn(SchedulerProvider.Dispatcher).
            Bind(out filesListRo_).
            Subscribe(inner =>
            {
               var list = new List<MachineSystemNcFileConfig>();
               foreach(var file in filesList_.Items)
               {
                  // The hard cast means every item in filesList_ must be a
                  // MachineSystemNcFileConfigVm; any other IHierarchicalVm would throw here.
                  list.Add(((MachineSystemNcFileConfigVm)file).Model);
               }

               // After an add, a remove or a full resync, Model becomes a fresh config built from
               // the children in list order.
               Model = new MachineSystemNcFilesConfig(list);
               HierarchicalName = Model?.ComponentConfigTitle + string.Format(" ({0})",  filesList_.Count);
            }).
            DisposeWith(cleanup_);

         AddFile = ReactiveCommand.Create(() =>
         {
            var newFileVm = new MachineSystemNcFileConfigVm(Services);
            newFileVm.AssignModel(MachineSystemNcFileConfig.GetDefaultConfig());
            filesList_.Add(newFileVm);
         }).DisposeWith(cleanup_);

         // Enables DeleteFile only while a child is selected.
         var canDeleteObs = this.WhenAnyValue(x => x.SelectedChild).
            Select(x => x != null).
            ObserveOn(SchedulerProvider.Dispatcher);

         DeleteFile = ReactiveCommand.Create(() =>
         {
            filesList_.Remove(selectedChild_);
         }, canDeleteObs).DisposeWith(cleanup_);

      }

      public override void AssignModel(MachineSystemNcFilesConfig model)
      {
         if (model == null)
         {
            throw new ArgumentNullException(nameof(model));
         }

         // The children are rebuilt from model.Files before the base stores the model.
         SyncOutputsSourceList(model.Files);
         base.AssignModel(model);
      }

      private void SyncOutputsSourceList(IEnumerable<MachineSystemNcFileConfig> files)
      {
         // Dropping the per-child watcher during the bulk edit means the clear and the refill do
         // not rebuild Model through that watcher. ConnectFilesSub then watches the new set.
         DisconnectFilesSub();

         // Edit batches the clear and all the adds into a single change set for subscribers.
         filesList_.Edit(inner =>
         {
            inner.Clear();

            // A null file list leaves the collection empty.
            if (files != null)
            {
               foreach (var file in files)
               {
                  var newConfigVm = new MachineSystemNcFileConfigVm(Services);
                  newConfigVm.AssignModel(file);
                  inner.Add(newConfigVm);
               }
            }
         });

         ConnectFilesSub();
      }

      private void DisconnectFilesSub()
      {
         ncFilesConfigSub_?.Dispose();
         ncFilesConfigSub_ = null;
      }

      private void ConnectFilesSub()
      {
         // Fires whenever any child's ModelObject property changes, so an edit inside one file
         // updates the whole config. This rebuild is not marshalled to the dispatcher.
         ncFilesConfigSub_ = filesList_.Connect().
            WhenValueChanged(x => x.ModelObject).
            Subscribe(_ =>
            {
               var list = new List<MachineSystemNcFileConfig>();
               foreach(var file in filesList_.Items)
               {
                  list.Add(((MachineSystemNcFileConfigVm)file).Model);
               }

               Model = new MachineSystemNcFilesConfig(list);
            });
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// disposed_ turns repeated calls into no-ops. The watcher is disposed first, so disposing
      /// the children cannot trigger rebuilds. Children are disposed only if they implement
      /// IDisposable, then the commands and list subscription in cleanup_, and finally the source
      /// list itself.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (!disposed_)
         {
            if (disposing)
            {
               DisconnectFilesSub();

               foreach(var item in filesList_.Items)
               {
                  var vm = item as IDisposable;
                  vm?.Dispose();
               }

               cleanup_.Dispose();
               filesList_.Dispose();
            }

            disposed_ = true;
         }
      }

   }
}
