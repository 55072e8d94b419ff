using Solsarel.Core.Files;
using Solsarel.Core.Unique;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma
{
	/// <summary>
	/// Contains a repository of consumable usage information for a single machine.
	/// </summary>
	/// <remarks>
	/// This object is intended to be serialized to its own file, not as a subset of a larger object.
	/// As such, any unique entities that it contains are not assumed to be part of a larger database.
	/// </remarks>
	[JsonConverter(typeof(FileConsumableGroupAliasUsageRepositoryJsonConverter))]
	public class FileConsumableGroupAliasUsageRepository : ReactiveObject, IFileSerializableObject, IDisposable, IPlasmaTechEntity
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
		/// Gets the <see cref="ConsumableUsageEntry"/>s that represent machine's operational history.
		/// </summary>
		public IUniqueEntityRepository<ConsumableUsageEntry> UsageEntries { get; }


		/// <summary>
		/// Creates a new <see cref="FileConsumableGroupAliasUsageRepository"/> instance.
		/// </summary>
		public FileConsumableGroupAliasUsageRepository()
		{
			UsageEntries = new InMemoryUniqueEntityRepository<ConsumableUsageEntry>();

			var unsaved = this
			   .WhenAnyValue(x => x.UnsavedChanges)
			   .StartWith(unsavedChanges_)
			   .ObserveOn(Scheduler.Immediate)
				.DistinctUntilChanged()
			   .Publish(unsavedChanges_);

			UnsavedChangesObs = unsaved;

			var otherObs = Observable
				.Merge(
					GetChildUnsavedObservable(UsageEntries)
				);

			// Only sets the flag. Once it is true, later entry changes raise nothing, and nothing
			// in this class sets it back to false.
			var childObs = otherObs.Subscribe(_ => UnsavedChanges = true);

			var disp = new CompositeDisposable();
			// Connecting makes the published stream live; disposing cleanup_ disconnects it and
			// stops watching UsageEntries.
			disp.Add(unsaved.Connect());
			disp.Add(childObs);
			cleanup_ = disp;
		}


		private IObservable<bool> GetChildUnsavedObservable(IUniqueEntityRepository repo)
		{
			// The handler is attached on subscription and detached on dispose; each
			// EntitiesChanged event maps to true.
			return Observable
				.FromEventPattern(h => repo.EntitiesChanged += h, h => repo.EntitiesChanged -= h)
				.Select(_ => true);
		}


		public object GetSerializableObject()
		{
			// The object itself is serialized; the JsonConverter attribute controls the file
			// layout.
			return this;
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		protected virtual void Dispose(bool disposing)
		{
			// Repeated Dispose calls do nothing after the first.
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
