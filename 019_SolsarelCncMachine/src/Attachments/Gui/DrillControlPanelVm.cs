/*
 * Builds the view models for a drill panel: two global status rows, a list of purge targets, and
 * one control per drill station, all read from a DrillHalComponent. Drills are sorted by
 * DrillNumber for both the target list and the station list, so the two stay in the same order.
 * Choosing a purge target writes its number to the component's UserPurgeTarget. Every status row
 * and station control is added to one CompositeDisposable, which Dispose releases once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui
{
	public class DrillControlPanelVm : ReactiveObject, IDisposable
	{
		private readonly DrillHalComponent drillComponent_;
		private DrillPurgeTargetVm selectedPurgeTarget_;
		private bool disposed_;

		public DrillStatusRowVm PurgeEnable { get; }
		public DrillStatusRowVm ManualPurgeSwitch { get; }
		public IReadOnlyList<DrillStatusRowVm> GlobalStatusRows { get; }
		public IReadOnlyList<DrillPurgeTargetVm> PurgeTargets { get; }
		public IReadOnlyList<DrillStationControlVm> Drills { get; }

		/// <summary>
		/// Any non-null set writes the target to the component, even if the same target is chosen
		/// again; a null set changes the selection without writing anything.
		/// </summary>
		public DrillPurgeTargetVm SelectedPurgeTarget
		{
			get { return selectedPurgeTarget_; }
			set
			{
				this.RaiseAndSetIfChanged(ref selectedPurgeTarget_, value);
				if (value != null)
				{
					drillComponent_.UserPurgeTarget.SetValue(value.Target);
				}
			}
		}

		/// <summary>
		/// Field initialisers run before the constructor body, so cleanup_ already exists when
		/// DisposeWith is called there.
		/// </summary>
		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

		public DrillControlPanelVm(
			ISchedulerProvider schedulerProvider,
			DrillHalComponent drillComponent,
			IDeviceOutputOverrideController overrideController)
		{
			if (schedulerProvider == null)
			{
				throw new ArgumentNullException(nameof(schedulerProvider));
			}

			drillComponent_ = drillComponent ?? throw new ArgumentNullException(nameof(drillComponent));

			if (overrideController == null)
			{
				throw new ArgumentNullException(nameof(overrideController));
			}

			// The two rows differ in highlightWhenTrue: the purge system row passes false and the
			// manual switch row passes true.
			PurgeEnable = new DrillStatusRowVm(
				schedulerProvider,
				"Purge System",
				drillComponent.DrillEnable.ValueObs,
				() => drillComponent.DrillEnable.Value,
				"Enabled",
				"Disabled",
				highlightWhenTrue: false).DisposeWith(cleanup_);

			ManualPurgeSwitch = new DrillStatusRowVm(
				schedulerProvider,
				"Manual Drill Purge Switch",
				drillComponent.UserOverride.ValueObs,
				() => drillComponent.UserOverride.Value,
				"Pressed",
				"Released",
				highlightWhenTrue: true).DisposeWith(cleanup_);

			GlobalStatusRows = new ReadOnlyCollection<DrillStatusRowVm>(new[]
			{
				PurgeEnable,
				ManualPurgeSwitch
			});

			// "All" uses -1 and always comes first; for drills numbered 3 and 1 the list is All,
			// Drill 1, Drill 3.
			var targets = new List<DrillPurgeTargetVm>
			{
				new DrillPurgeTargetVm("All", -1)
			};
			targets.AddRange(drillComponent.Drills
				.OrderBy(d => d.DrillNumber)
				.Select(d => new DrillPurgeTargetVm($"Drill {d.DrillNumber}", d.DrillNumber)));
			PurgeTargets = new ReadOnlyCollection<DrillPurgeTargetVm>(targets);
			// Set through the field, not the property, so building the panel selects "All" without
			// writing it to the component.
			selectedPurgeTarget_ = PurgeTargets[0];

			var drills = new List<DrillStationControlVm>();
			foreach (var drill in drillComponent.Drills.OrderBy(d => d.DrillNumber))
			{
				drills.Add(new DrillStationControlVm(schedulerProvider, drill, overrideController)
					.DisposeWith(cleanup_));
			}
			Drills = new ReadOnlyCollection<DrillStationControlVm>(drills);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed_)
			{
				return;
			}

			if (disposing)
			{
				cleanup_.Dispose();
			}

			disposed_ = true;
		}
	}

	/// <summary>
	/// A label and the number sent to UserPurgeTarget; ToString returns the title so list displays
	/// show it.
	/// </summary>
	public class DrillPurgeTargetVm
	{
		public string Title { get; }
		public int Target { get; }

		public DrillPurgeTargetVm(string title, int target)
		{
			Title = title ?? throw new ArgumentNullException(nameof(title));
			Target = target;
		}

		public override string ToString()
		{
			return Title;
		}
	}
}
