using Solsarel.Core.Files;
using Solsarel.Core.Unique;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma
{
	/// <summary>
	/// Contains a repository of teminology aliases for an entire system (single machine),
	/// used to allow <see cref="FileConsumableGroupAliasUsageRepository">ConsumableGroupAliasUsageRepositories</see>
	/// to not have to save the text strings of ConsumableGroups over and over again, only the IDs.
	/// </summary>
	[JsonConverter(typeof(FileConsumableGroupAliasRepositoryJsonConverter))]
	public class FileConsumableGroupAliasRepository : ReactiveObject, IFileSerializableObject, IDisposable, IPlasmaTechEntity
	{
		private readonly IDisposable cleanup_;
		private bool disposed_;
		private bool unsavedChanges_;
		private string path_;


		/// <summary>
		/// Gets or sets a bool representing whether or not there are unsaved changes in the current object.
		/// </summary>
		public bool UnsavedChanges
		{
			get { return unsavedChanges_; }
			set { this.RaiseAndSetIfChanged(ref unsavedChanges_, value); }
		}


		/// <summary>
		/// Gets an observable which reports the current and any future values of the unsaved changes flag.
		/// </summary>
		public IObservable<bool> UnsavedChangesObs { get; private set; }


		/// <summary>
		/// Gets or sets the path of the file to serialize to or deserialize from.
		/// This is a generic-purpose path that is not actually used by the class or serialization system,
		/// it is only for consumers of the object to be able to know where it was loaded from or is saved to.
		/// </summary>
		public string Path
		{
			get { return path_; }
			set { this.RaiseAndSetIfChanged(ref path_, value); }
		}


		/// <summary>
		/// Gets the full type name of this object.
		/// </summary>
		public string TypeString => GetType().FullName;


		/// <summary>
		/// Gets the version of the file type this object represents.
		/// </summary>
		public double Version => FILE_VERSION;


		/// <summary>
		/// Gets or sets the <see cref="PlasmaTechRepository"/> that contains this object.
		/// It will be null until the object gets assigned to a PlasmaTechRepository instance.
		/// </summary>
		public PlasmaTechRepository ParentRepository { get; private set; }


		/// <summary>
		/// Gets the <see cref="ConsumableGroupAlias"/>es that are part of this file.
		/// </summary>
		public IUniqueEntityRepository<ConsumableGroupAlias> Aliases { get; }


		/// <summary>
		/// -1 means no parent repository; AssignParentRepository replaces it.
		/// </summary>
		public FileConsumableGroupAliasRepository()
			: this(-1)
		{
		}


		/// <summary>
		/// Gets the ID of the parent PlasmaTechRepository.
		/// </summary>
		public int ParentRepositoryId { get; private set; } = -1;


		/// <summary>
		/// Creates a new <see cref="FileConsumableGroupAliasRepository"/> instance.
		/// </summary>
		public FileConsumableGroupAliasRepository(int id)
		{
			ParentRepositoryId = id;
			Aliases = new InMemoryUniqueEntityRepository<ConsumableGroupAlias>();

			// StartWith emits the current flag at once, and Publish with an initial value replays
			// the latest value to late subscribers. Nothing is emitted until Connect below.
			var unsaved = this
			   .WhenAnyValue(x => x.UnsavedChanges)
			   .StartWith(unsavedChanges_)
			   .ObserveOn(Scheduler.Immediate)
			   .Publish(unsavedChanges_);

			UnsavedChangesObs = unsaved;

			var otherObs = Observable
				.Merge(
					GetChildUnsavedObservable(Aliases)
				);

			// Setting false and then true makes RaiseAndSetIfChanged fire even when the flag is
			// already true, so observers see every child change.
			var childObs = otherObs.Subscribe(_ => { UnsavedChanges = false; UnsavedChanges = true; });

			var disp = new CompositeDisposable();
			// Connecting makes the published stream live; disposing cleanup_ disconnects it.
			disp.Add(unsaved.Connect());
			disp.Add(childObs);
			cleanup_ = disp;
		}


		/// <summary>
		/// Assigns a parent repository to this object.
		/// </summary>
		/// <param name="repository">The parent repository.</param>
		/// <remarks>
		/// Used to finish setting up the aliases from the deserialize step on new loads.
		/// </remarks>
		public void AssignParentRepository(PlasmaTechRepository repository)
		{
			// repository must not be null. A null Description gives the id -1.
			ParentRepository = repository;
			ParentRepositoryId = repository.Description?.Id ?? -1;

			foreach (var group in ParentRepository.ConsumableGroups.Entities.Items)
			{
				var aliasesForGroup = Aliases.Entities.Items.Where(x => x.AliasedGroup.Id == group.Id);
				var unFinalized = aliasesForGroup.FirstOrDefault(x => !x.Finalized);

				// Every group in the parent gets exactly one unfinalized alias to collect new
				// usage: it takes the group's name, a fresh GUID, and zero pierce count and cut
				// time.
				if (unFinalized == null)
				{
					Aliases.AddOrUpdate(new ConsumableGroupAlias(-1, 1, group.Name, Guid.NewGuid().ToString(), false, 0, 0, group));
				}
				else
				{
					// All aliases of the group are rebuilt so that AliasedGroup points at the
					// parent's group instance rather than the deserialized one.
					foreach (var alias in aliasesForGroup)
					{
						Aliases.AddOrUpdate(new ConsumableGroupAlias(alias.Id, alias.Revision, alias.Name, alias.Uuid, alias.Finalized, alias.PierceCount, alias.CutTimeMs, group));
					}
				}
			}
		}


		private IObservable<bool> GetChildUnsavedObservable(IUniqueEntityRepository repo)
		{
			// The handler is attached on subscription and detached when the subscription is
			// disposed; each EntitiesChanged event maps to true.
			return Observable
				.FromEventPattern(h => repo.EntitiesChanged += h, h => repo.EntitiesChanged -= h)
				.Select(_ => true);
		}


		/// <summary>
		/// The object itself is serialized; its JsonConverter attribute controls the file format.
		/// </summary>
		public object GetSerializableObject()
		{
			return this;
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
					cleanup_.Dispose();
				}

				disposed_ = true;
			}
		}


		public const double FILE_VERSION = 1;
	}
}
