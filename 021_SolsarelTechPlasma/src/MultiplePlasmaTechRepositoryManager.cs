/*
 * Keeps the registered plasma tech repositories and consumable group alias repositories, each
 * paired with a selection controller created when it is registered, and tracks which controller of
 * each kind is active. Changing ActivePlasmaTechRepository looks up that repository's controller
 * and passes it to AssignActiveController. That method also picks the consumable controller whose
 * ParentRepositoryId equals the repository's Description.Id. Subscriptions set up in the
 * constructor raise property-changed notifications for TechSelection, MaterialProfile and
 * SelectedConsumables when the active controllers change or when their values change.
 * AssignPlasmaSelection chooses a controller by name and applies a stored entry reference to it.
 */
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma
{
  /// <summary>
  /// Implements IPlasmaTechSelectionProvider by reading through to the active controllers; each
  /// repository list is kept in step with its controller list, with one controller per repository.
  /// </summary>
  public class MultiplePlasmaTechRepositoryManager : ReactiveObject, IPlasmaTechSelectionProvider
  {
    private readonly ISchedulerProvider schedulerProvider_;

    /// <summary>
    /// Each repository instance appears at most once, because registration checks Contains before
    /// adding.
    /// </summary>
    private readonly SourceList<PlasmaTechRepository> availableTechRepositories_ = new SourceList<PlasmaTechRepository>();
    public IObservableList<PlasmaTechRepository> AvailableTechRepositories
    {
      // Returns a read-only observable view, so callers can watch additions and removals but can
      // change the list only through Register and Unregister.
      get { return availableTechRepositories_.AsObservableList(); }
    }

    private readonly SourceList<IPlasmaTechSelectionController> techSelectionControllers_ = new SourceList<IPlasmaTechSelectionController>();
    public IObservableList<IPlasmaTechSelectionController> TechSelectionControllers
    {
      get { return techSelectionControllers_.AsObservableList(); }
    }

    private IPlasmaTechSelectionController activeTechSelectionController_;
    public IPlasmaTechSelectionController ActiveTechSelectionController
    {
      get { return activeTechSelectionController_; }
      private set { this.RaiseAndSetIfChanged(ref activeTechSelectionController_, value); }
    }

    private PlasmaTechRepository activePlasmaTechRepository_;
	public PlasmaTechRepository ActivePlasmaTechRepository
	{
      get { return activePlasmaTechRepository_; }
      private set { this.RaiseAndSetIfChanged(ref activePlasmaTechRepository_, value); }
	}

    public PlasmaTechSelectionState TechSelection
    {
      // Null when no tech controller is active.
      get { return ActiveTechSelectionController?.TechSelection; }
    }

    public MaterialProfileType MaterialProfile
    {
      // Falls back to Flat when no tech controller is active, so the value is never read from a
      // null controller.
      get { return ActiveTechSelectionController == null ? MaterialProfileType.Flat : ActiveTechSelectionController.MaterialProfile; }
    }

    private readonly SourceList<FileConsumableGroupAliasRepository> availableConsumableGroupAliasRepositories_ = new SourceList<FileConsumableGroupAliasRepository>();
    public IObservableList<FileConsumableGroupAliasRepository> AvailableConsumableGroupAliasRepositories
    {
      get { return availableConsumableGroupAliasRepositories_.AsObservableList(); }
    }

    private readonly SourceList<IPlasmaConsumableSelectionController> consumableControllers_ = new SourceList<IPlasmaConsumableSelectionController>();
    public IObservableList<IPlasmaConsumableSelectionController> ConsumableControllers
    {
      get { return consumableControllers_.AsObservableList(); }
    }

    private IPlasmaConsumableSelectionController activeConsumableController_;
    public IPlasmaConsumableSelectionController ActiveConsumableController
    {
      get { return activeConsumableController_; }
      private set { this.RaiseAndSetIfChanged(ref activeConsumableController_, value); }
    }

    private FileConsumableGroupAliasRepository activeConsumableRepository_;
    public FileConsumableGroupAliasRepository ActiveConsumableRepository
    {
      get { return activeConsumableRepository_; }
      private set { this.RaiseAndSetIfChanged(ref activeConsumableRepository_, value); }
    }

    public PlasmaConsumableSelectionState SelectedConsumables
    {
      get { return ActiveConsumableController?.Selection; }
    }

    public MultiplePlasmaTechRepositoryManager(ISchedulerProvider schedulerProvider)
    {
      schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException("schedulerProvider");

      // WhenPropertyChanged watches every controller in the list, including ones added later, so
      // it also fires for inactive controllers; the reference check passes on only changes from
      // the active one. A TechSelection change raises MaterialProfile as well.
      techSelectionControllers_.Connect().WhenPropertyChanged(x => x.TechSelection).ObserveOn(schedulerProvider_.Immediate).Subscribe( (pair) =>
      {
        if (ReferenceEquals(pair.Sender, activeTechSelectionController_))
        {
          this.RaisePropertyChanged(nameof(TechSelection));
          this.RaisePropertyChanged(nameof(MaterialProfile));
        }
      });
      techSelectionControllers_.Connect().WhenPropertyChanged(x => x.MaterialProfile).ObserveOn(schedulerProvider_.Immediate).Subscribe((pair) =>
      {
        if (ReferenceEquals(pair.Sender, activeTechSelectionController_))
        {
          this.RaisePropertyChanged(nameof(MaterialProfile));
        }
      });
      consumableControllers_.Connect().WhenPropertyChanged(x => x.Selection).ObserveOn(schedulerProvider_.Immediate).Subscribe((pair) =>
      {
        if (ReferenceEquals(pair.Sender, activeConsumableController_))
        {
          this.RaisePropertyChanged(nameof(SelectedConsumables));
        }
      });

      // WhenAnyValue emits the current value on subscribe, so this runs once at construction with
      // null and then on each change. A repository with no matching controller yields null, which
      // AssignActiveController ignores because the list does not contain it.
      this.WhenAnyValue(x => x.ActivePlasmaTechRepository).ObserveOn(schedulerProvider_.Immediate).Subscribe((active) =>
      {
        if (ActivePlasmaTechRepository == null)
        {
          ActiveTechSelectionController = null;
          return;
        }
        AssignActiveController(techSelectionControllers_.Items.FirstOrDefault(x => ReferenceEquals(x.Repository, ActivePlasmaTechRepository)));
      });
      // Swapping the active controller changes what TechSelection and MaterialProfile return, so
      // both are raised on every swap.
      this.WhenAnyValue(x => x.ActiveTechSelectionController).ObserveOn(schedulerProvider_.Immediate).Subscribe((active) =>
      {
        this.RaisePropertyChanged(nameof(TechSelection));
        this.RaisePropertyChanged(nameof(MaterialProfile));
      });
      this.WhenAnyValue(x => x.ActiveConsumableController).ObserveOn(schedulerProvider_.Immediate).Subscribe((active) =>
      {
        this.RaisePropertyChanged(nameof(SelectedConsumables));
      });
    }

    /// <summary>
    /// Adds the repository and a new controller for it only once; registering the same instance
    /// again adds nothing.
    /// </summary>
    public void RegisterPlasmaTechRepository(PlasmaTechRepository repo)
    {
      if (!availableTechRepositories_.Items.Contains(repo))
      {
        availableTechRepositories_.Add(repo);
        techSelectionControllers_.Add(new PlasmaTechSelectionController(repo));
      }
      // Auto-selects only while exactly one repository is registered, as after the first
      // registration; with two or more, the active repository is left as it is.
      if ((availableTechRepositories_.Items.Count() == 1))
      {
        ActivePlasmaTechRepository = repo;
      }

    }

    /// <summary>
    /// Removes the repository and the controller bound to it by reference; the active repository
    /// and the active controllers are not touched here.
    /// </summary>
    public void UnregisterPlasmaTechRepository(PlasmaTechRepository repo)
    {
      if (availableTechRepositories_.Items.Contains(repo))
      {
        availableTechRepositories_.Remove(repo);

        if (techSelectionControllers_.Items.FirstOrDefault(x => ReferenceEquals(x.Repository, repo)) is PlasmaTechSelectionController foundTechController)
        {
          techSelectionControllers_.Remove(foundTechController);
        }
      }
    }

    public void RegisterConsumableGroupAliasRepository(FileConsumableGroupAliasRepository repo)
    {
      if (!availableConsumableGroupAliasRepositories_.Items.Contains(repo))
      {
        availableConsumableGroupAliasRepositories_.Add(repo);
        consumableControllers_.Add(new PlasmaConsumableSelectionController(repo));
      }

      // Recomputed on every call, even for a duplicate registration: takes the first consumable
      // controller whose ParentRepositoryId equals the active repository's Description.Id, and
      // sets null when none matches.
      ActiveConsumableController = consumableControllers_.Items.FirstOrDefault(x => x.AliasRepository.ParentRepositoryId == ActivePlasmaTechRepository?.Description.Id);
    }

    public void UnregisterConsumableGroupAliasRepository(FileConsumableGroupAliasRepository repo)
    {
      if (availableConsumableGroupAliasRepositories_.Items.Contains(repo))
      {
        availableConsumableGroupAliasRepositories_.Remove(repo);

        if (consumableControllers_.Items.FirstOrDefault(x => ReferenceEquals(x.AliasRepository, repo)) is PlasmaConsumableSelectionController foundConsumableController)
        {
          consumableControllers_.Remove(foundConsumableController);
        }
      }
    }

    /// <summary>
    /// Controllers not in the list, including null, are ignored. Unlike
    /// RegisterConsumableGroupAliasRepository, this keeps the current consumable controller when
    /// none belongs to the new repository. ActivePlasmaTechRepository is not updated here.
    /// </summary>
    public void AssignActiveController(IPlasmaTechSelectionController cont)
    {
      if (techSelectionControllers_.Items.Contains(cont))
      {
        ActiveTechSelectionController = cont;
        var foundConsumableCont = consumableControllers_.Items.FirstOrDefault(x => x.AliasRepository.ParentRepositoryId == cont.Repository.Description.Id);
        if (foundConsumableCont != null)
        {
          ActiveConsumableController = foundConsumableCont;
        }
      }
    }

    /// <summary>
    /// Returns false when no tech controllers exist; otherwise it returns whatever
    /// AssignSettingFromReference on the chosen active controller reports.
    /// </summary>
    public bool AssignPlasmaSelection(PlasmaEntryReference reference)
    {
      if (techSelectionControllers_.Items.Count() <= 0)
      {
        return false;
      }

      // Compares each repository's Description.Name with PlasmaName through
      // CompareLowerNoWhitespace; the first match wins.
      if (techSelectionControllers_.Items.FirstOrDefault(x => x.Repository.Description.Name.CompareLowerNoWhitespace(reference.PlasmaName)) is IPlasmaTechSelectionController found)
      {
        AssignActiveController(found);
      }
      else if (ActiveTechSelectionController == null) // If nothing active yet and nothing exactly matches, just pick the first one
      {
        AssignActiveController(techSelectionControllers_.Items.FirstOrDefault());
      }

      // When no name matches and a controller is already active, the reference is applied to that
      // existing controller.
      return ActiveTechSelectionController.AssignSettingFromReference(reference);
    }
  }
}
