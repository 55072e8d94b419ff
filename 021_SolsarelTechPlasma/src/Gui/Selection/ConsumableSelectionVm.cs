/*
 * Keeps the view's chosen consumable group alias in step with the consumable selection controller,
 * and keeps that controller's consumable group in step with the tech selection. On activation it
 * first seeds SelectedConsumables from the controller, then sets up three watches that are
 * disposed with the activation: a user pick goes to SelectConsumables, a tech selection change
 * goes to SelectConsumableGroup, and a controller selection change flows back into
 * SelectedConsumables. Each watch compares against the current value before writing, so a value
 * one watch sets does not bounce back through another as a repeated call.
 */
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
	public class ConsumableSelectionVm : PlasmaTechSelectionVmBase
	{
		private readonly IPlasmaTechSelectionController techSelectionControl_;

		private readonly IPlasmaConsumableSelectionController consumableControl_;

		private ConsumableGroupAlias selectedConsumables_;

		public string ConsumableAliasTitle { get; }

		public IObservableList<ConsumableGroupAlias> AvailableConsumables => consumableControl_.AvailableConsumableGroupAliases;

		public ConsumableGroupAlias SelectedConsumables
		{
			get => selectedConsumables_;
			set => this.RaiseAndSetIfChanged(ref selectedConsumables_, value);
		}

		public ConsumableSelectionVm(PlasmaTechSelectionVmCommonServices commonServices, IPlasmaTechSelectionController techSelectionControl, IPlasmaConsumableSelectionController consumableControl)
			: base(commonServices)
		{
			techSelectionControl_ = techSelectionControl ?? throw new ArgumentNullException(nameof(techSelectionControl));
			consumableControl_ = consumableControl ?? throw new ArgumentNullException(nameof(consumableControl));

			ConsumableAliasTitle = Translator.Translate("Consumables");

			this.WhenActivated((disposables) =>
			{
				InitVms();
				this.WatchVmValue(SchedulerProvider, (x) => x.SelectedConsumables, (c) =>
				{
					// A null pick is never pushed, so clearing the view does not clear the
					// controller; a pick equal to the active consumables is skipped to avoid
					// re-selecting what the controller already holds.
					if (c != null && c != consumableControl_.Selection?.ActiveConsumables)
					{
						consumableControl_.SelectConsumables(c);
					}
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, (x) => x.techSelectionControl_.TechSelection, (sel) =>
				{
					if (sel != null && consumableControl_.Selection.ActiveConsumableGroup != sel.ActiveConsumableGroup)
					{
						consumableControl_.SelectConsumableGroup(sel.ActiveConsumableGroup);
					}
				}, disposables);

				this.WatchVmValue(SchedulerProvider, (x) => x.consumableControl_.Selection, (sel) =>
				{
					// A null controller selection clears the view, while a non-null one is copied
					// only when it differs, so an unchanged alias does not raise a property
					// change.
					if (sel == null)
					{
						SelectedConsumables = null;
					}
					else if (SelectedConsumables != sel.ActiveConsumables)
					{
						SelectedConsumables = sel.ActiveConsumables;
					}
				}, disposables);
			});
		}

		/// <summary>
		/// Copies the controller's consumables only when present; otherwise SelectedConsumables
		/// keeps whatever it held before activation.
		/// </summary>
		private void InitVms()
		{
			if (consumableControl_.Selection != null && consumableControl_.Selection.ActiveConsumables != null)
			{
				SelectedConsumables = consumableControl_.Selection.ActiveConsumables;
			}
		}
	}
}
