using Solsarel.Core;
using Solsarel.Core.Files.MultiDocument;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma.Gui
{
   /// <summary>
   /// Takes care of registering PlasmaTechRepositories respectively their corresponding FileConsumableGroupAliasRepository
   /// to a certain MultiplePlasmaTechRepositoryManager. It is hard to explain why these classes exist in the first place.
   /// The situation is that we have a workspace object in the GUI that registers user-mangegable "TechTreeObjects"
   /// that should be up and running during all kinds of programs, inclusive, but not only the GUI.<br/>
   /// The purpose of the handler is to automatically register other things when a "PlasmaTechRepository" is instantiated 
   /// by the workspace. Of course one alternative would be to create the PlasmaTechRepository directly and pass some
   /// MultiplePlasmaTechRepositoryManager to it along with that other stuff. But one reason for creating the handler is
   /// to decouple these things from each other.
   /// </summary>
   public class PlasmaTechRepositoryRegistrationHandler : IDisposable
   {
      private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
      private bool disposed_;
      private readonly string aliasPathRoot_;
      private readonly string aliasPathSuffix_;
      private readonly MultiplePlasmaTechRepositoryManager manager_;
      private readonly MultiDocumentWorkspace<PlasmaTechRepository> plasmaWorkspace_;
      private readonly MultiDocumentWorkspace<FileConsumableGroupAliasRepository> aliasWorkspace_;
      private readonly FileConsumableGroupAliasRepositoryFactory aliasRepoFactory_;
      /// <summary>
      /// Is always true because it's inconceivable that this object could manage nothing for whatever reason.
      /// </summary>
      public IObservable<bool> EnabledObs => Observable.Return(true);
      /// <summary>
      /// See Enabled Obs.
      /// </summary>
      public bool Enabled => true;
      /// <summary>
      /// Ctor.
      /// </summary>
      /// <param name="manager"></param>
      /// <param name="plasmaWorkspace"></param>
      /// <param name="aliasWorkspace"></param>
      /// <param name="aliasRepoFactory"></param>
      /// <param name="aliasPathRoot"></param>
      /// <param name="aliasPathSuffix"></param>
      public PlasmaTechRepositoryRegistrationHandler(
         MultiplePlasmaTechRepositoryManager manager, 
         MultiDocumentWorkspace<PlasmaTechRepository> plasmaWorkspace, 
         MultiDocumentWorkspace<FileConsumableGroupAliasRepository> aliasWorkspace,
         FileConsumableGroupAliasRepositoryFactory aliasRepoFactory,
         string aliasPathRoot, 
         string aliasPathSuffix)
      {
         // All arguments are required, and a null one throws before any subscription is made.
         manager_ = manager ?? throw new ArgumentNullException(nameof(manager));
         plasmaWorkspace_ = plasmaWorkspace ?? throw new ArgumentNullException(nameof(plasmaWorkspace));
         aliasWorkspace_ = aliasWorkspace ?? throw new ArgumentNullException(nameof(aliasWorkspace));
         aliasRepoFactory_ = aliasRepoFactory ?? throw new ArgumentNullException(nameof(aliasRepoFactory));
         aliasPathRoot_ = aliasPathRoot ?? throw new ArgumentNullException(nameof(aliasPathRoot));
         aliasPathSuffix_ = aliasPathSuffix ?? throw new ArgumentNullException(nameof(aliasPathSuffix));

         // Each added repository gets registered along with its alias repository. Removal
         // unregisters only the plasma repository. Change reasons other than Add, AddRange, Remove
         // and RemoveRange register and unregister nothing.
         plasmaWorkspace_.Documents.Connect().Subscribe((changed) =>
         {
            foreach(var value in changed)
            {
               switch(value.Reason)
               {
                  case DynamicData.ListChangeReason.Add:
                     manager_.RegisterPlasmaTechRepository(value.Item.Current);
                     manager_.RegisterConsumableGroupAliasRepository(CreateAliasRepository(value.Item.Current));
                     break;
                  case DynamicData.ListChangeReason.AddRange:
                     foreach(var item in value.Range)
                     {
                        manager_.RegisterPlasmaTechRepository(item);
                        manager_.RegisterConsumableGroupAliasRepository(CreateAliasRepository(item));
                     }
                     break;
                  case DynamicData.ListChangeReason.Remove:
                     manager_.UnregisterPlasmaTechRepository(value.Item.Current);
                     break;
                  case DynamicData.ListChangeReason.RemoveRange:
                     foreach (var item in value.Range)
                     {
                        manager_.UnregisterPlasmaTechRepository(item);
                     }
                     break;
               }
            }

         }).DisposeWith(cleanup_);
      }

      private FileConsumableGroupAliasRepository CreateAliasRepository(PlasmaTechRepository repo)
      {
         // No separator is inserted, so the root must end with one. For example, root "aliases/",
         // Id 7 and suffix ".json" give "aliases/7.json" before slash normalization.
         var path = (aliasPathRoot_ + repo.Description.Id.ToString() + aliasPathSuffix_)
            .NormalizeFileSlashes();

         FileConsumableGroupAliasRepository result = null;

         //should be created or loaded, depending on whether it exists or not
         if(File.Exists(path))
         {
            // Any exception while loading falls back to an empty repository instead of breaking
            // the registration of the plasma repository.
            try
            {
               result = aliasRepoFactory_.Create(path);
               // A freshly loaded repository matches its file, so it starts with nothing to save.
               result.UnsavedChanges = false;
            }
            catch
            {
               result = new FileConsumableGroupAliasRepository();
               // An unreadable file is treated like a missing one: an empty repository marked as
               // unsaved.
               result.UnsavedChanges = true;
            }
         }
         else
         {
            result = new FileConsumableGroupAliasRepository();
            result.UnsavedChanges = true;
         }

         // The path is set on every branch, so an empty replacement still points at the file
         // derived from the repository Id.
         result.Path = path;
         result.AssignParentRepository(repo);

         // The alias repository is in the alias workspace before it is returned, so it is already
         // there when the manager registers it.
         aliasWorkspace_.Add(result);
         return result;
      }


      #region IDisposable

      /// <summary>
      /// Dtor
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      /// <summary>
      /// Dtor
      /// </summary>
      /// <param name="disposing"></param>
      protected virtual void Dispose(bool disposing)
      {
         if (!disposed_)
         {
            if (disposing)
            {
               // This only ends the subscription, so later workspace changes are ignored.
               // Repositories already registered stay registered with the manager.
               cleanup_.Dispose();
            }
            disposed_ = true;
         }
      }
      #endregion

   }
}
