/*
 * A view model for a manual machine control panel: jogging, spindle start and stop, work offset
 * activation and zeroing, each driven from the UI. The constructor checks its dependencies, builds
 * the spindle commands and the feed and increment inputs, and copies work offsets and attachment
 * names into local lists. It then wires subscriptions that sync the feed radio buttons with the
 * numeric feed input and the jog increment input with the jog controller. One row view model is
 * kept per axis, each reading the selected offset and attachment through callbacks. All
 * subscriptions and commands go into cleanup_, which is released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Spindle;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
	public class ManualMachineControlPanelVm : VmBase, IDisposable
	{
		/// <summary>
		/// Jog increment bounds and step, all in the same units as MachineJogIncrement; every value
		/// passed to SetJogIncrement is clamped to this range.
		/// </summary>
		private const double MinJogIncrement = 0.001;
		private const double MaxJogIncrement = 1.000;
		private const double JogIncrementStep = 0.001;
		/// <summary>
		/// Preset feed fractions shown as radio buttons; the first one, 0.05, is also the starting
		/// feed.
		/// </summary>
		private static readonly double[] MouseFeedPercentages = new[] { 0.05, 0.25, 0.50, 1.0 };

		private readonly JogController jogController_;
		/// <summary>
		/// Holds the feed presets as DisplayableProxy&lt;double&gt; items, which the feed
		/// subscriptions below cast back to read their fractions.
		/// </summary>
		private readonly SourceList<IDisplayableValue> availableJogFeeds_ = new();
		private readonly CompositeDisposable cleanup_ = new();
		private readonly ObservableCollection<WorkOffset> availableWorkOffsets_ = new();
		private readonly ObservableCollection<string> availableAttachmentNames_ = new();
		/// <summary>
		/// Set only while SetJogIncrement writes the input box, so the input subscription ignores
		/// changes it made itself.
		/// </summary>
		private bool updatingJogIncrement_;
		private bool disposed_;

		private ReadOnlyObservableCollection<ManualAxisControlRowVm> axisRows_;
		private WorkOffset selectedWorkOffset_;
		private WorkOffset activeWorkOffset_;
		private string selectedAttachmentName_;

		public ReadOnlyObservableCollection<ManualAxisControlRowVm> AxisRows => axisRows_;
		public ReadOnlyObservableCollection<WorkOffset> AvailableWorkOffsets { get; }
		public ReadOnlyObservableCollection<string> AvailableAttachmentNames { get; }
		public WorkOffset SelectedWorkOffset
		{
			get => selectedWorkOffset_;
			set => this.RaiseAndSetIfChanged(ref selectedWorkOffset_, value);
		}
		public WorkOffset ActiveWorkOffset
		{
			get => activeWorkOffset_;
			private set => this.RaiseAndSetIfChanged(ref activeWorkOffset_, value);
		}
		public string SelectedAttachmentName
		{
			get => selectedAttachmentName_;
			set => this.RaiseAndSetIfChanged(ref selectedAttachmentName_, value);
		}
		public string WorkOffsetTitle => Translator.Translate("Target WCS");
		public string ActiveWorkOffsetTitle => Translator.Translate("Active WCS");
		public string ActivateWorkOffsetTitle => Translator.Translate("Activate");
		public string MeasureWithTitle => Translator.Translate("Measure With");

		public RadioButtonGroupVm JogFeedsRadioGroupVm { get; }
		public JogIncrementSelectionVm JogIncrementSelectionVm { get; }
		public bool HasSpindle { get; }
		public TitledIntTextBoxVm SpindleSpeedVm { get; }
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SpindleStartCommand { get; }
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SpindleStopCommand { get; }
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ActivateWorkOffsetCommand { get; }
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> IncrementJogDistanceCommand { get; }
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DecrementJogDistanceCommand { get; }
		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ZeroAllCommand { get; }
		public IntInputUpDownTextBoxVm JogFeedInput { get; }
		public TitledDoubleTextBoxVm JogIncrementInput { get; }

		public string SpindleStartTitle => Translator.Translate("Start");
		public string SpindleStopTitle => Translator.Translate("Stop");
		public string ZeroAllTitle => Translator.Translate("Zero All");

		public ManualMachineControlPanelVm(
			ISchedulerProvider schedulerProvider,
			ITranslationProvider translator,
			IObservableList<AxisJogController> axes,
			JogController jogController,
			IWorkOffsetController workOffsetController,
			AttachmentController attachmentController,
			ICommandHandler<MachineMdiCommand> mdiCommand,
			ICommandHandler<MachineSpindleOverrideCommand> spindleHandler,
			MachineSpindleConfig spindleConfig,
			KeyboardController keyboardController = null)
			: base(schedulerProvider, translator)
		{
			if (axes == null)
				throw new ArgumentNullException(nameof(axes));
			if (jogController == null)
				throw new ArgumentNullException(nameof(jogController));
			if (workOffsetController == null)
				throw new ArgumentNullException(nameof(workOffsetController));
			if (attachmentController == null)
				throw new ArgumentNullException(nameof(attachmentController));
			if (mdiCommand == null)
				throw new ArgumentNullException(nameof(mdiCommand));

			jogController_ = jogController;
			Title = Translator.Translate("Manual");
			AvailableWorkOffsets = new ReadOnlyObservableCollection<WorkOffset>(availableWorkOffsets_);
			AvailableAttachmentNames = new ReadOnlyObservableCollection<string>(availableAttachmentNames_);

			SpindleSpeedVm = new TitledIntTextBoxVm("Speed", SchedulerProvider, Translator, 1, int.MaxValue);
			SpindleSpeedVm.SetValue(1);
			// Disabled placeholders, so both commands exist when no spindle is configured; they
			// stay in cleanup_ and are disposed even if replaced below.
			SpindleStartCommand = ReactiveCommand.Create(() => { }, Observable.Return(false));
			SpindleStopCommand = ReactiveCommand.Create(() => { }, Observable.Return(false));
			cleanup_.Add(SpindleStartCommand);
			cleanup_.Add(SpindleStopCommand);
			if (spindleConfig != null && spindleHandler != null)
			{
				HasSpindle = true;
				var spindle = spindleConfig;
				var handler = spindleHandler;
				if (spindle.SerialVfdConfig != null)
				{
					// With a serial VFD the speed box is limited to its range and starts at the
					// maximum; the limits are cast to int, so fractional speeds are truncated.
					SpindleSpeedVm.UserInput.MinValue = (int)spindle.SerialVfdConfig.MinSpindleSpeed;
					SpindleSpeedVm.UserInput.MaxValue = (int)spindle.SerialVfdConfig.MaxSpindleSpeed;
					SpindleSpeedVm.SetValue((int)spindle.SerialVfdConfig.MaxSpindleSpeed);
				}
				else
				{
					SpindleSpeedVm.SetValue(1);
				}
				// The handler's enabled state is moved to the dispatcher because it drives the
				// commands' CanExecute, which the UI observes.
				var spindleCommandEnabled = handler.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher);
				SpindleStartCommand = ReactiveCommand.Create(() =>
					handler.Execute(new MachineSpindleOverrideCommand(true, SpindleSpeedVm.UserInput.Value)),
					spindleCommandEnabled);
				SpindleStopCommand = ReactiveCommand.Create(() =>
					handler.Execute(new MachineSpindleOverrideCommand(false, 0)),
					spindleCommandEnabled);
				cleanup_.Add(SpindleStartCommand);
				cleanup_.Add(SpindleStopCommand);
			}

			// Labels use the "P0" format with the translator's provider, so 0.25 shows as a whole
			// percentage in the user's culture.
			foreach (double percentage in MouseFeedPercentages)
				availableJogFeeds_.Add(new DisplayableProxy<double>(percentage, percentage.ToString("P0", Translator.FormatProvider)));
			JogFeedsRadioGroupVm = new RadioButtonGroupVm(availableJogFeeds_.AsObservableList(), SchedulerProvider);
			JogIncrementSelectionVm = new JogIncrementSelectionVm(SchedulerProvider, Translator, jogController);
			JogFeedInput = new IntInputUpDownTextBoxVm(SchedulerProvider, Translator)
			{
				MinValue = 1,
				MaxValue = 100,
				TickFrequency = 1
			};
			// The numeric feed is a whole percent (1 to 100), so 0.05 becomes 5.
			JogFeedInput.SetValue((int)(MouseFeedPercentages[0] * 100));
			JogIncrementInput = new TitledDoubleTextBoxVm("Jog Increment", SchedulerProvider, Translator,
				MinJogIncrement, MaxJogIncrement);
			JogIncrementInput.SetValueFormat("0.######", 6);
			// The controller's increment is clamped into range when positive, otherwise the
			// catalog's first default is used; false keeps this start-up value from being written
			// back to the controller.
			SetJogIncrement(jogController.MachineJogIncrement > 0
				? Math.Max(MinJogIncrement, Math.Min(MaxJogIncrement, jogController.MachineJogIncrement))
				: JogIncrementCatalog.DefaultIncrements[0], false);

			// Steps by 0.001 and rounds to six places so repeated additions do not pile up float
			// error. For example, 0.010 becomes 0.011, while 1.000 stays at the maximum. Decrement
			// does the same in reverse, stopping at 0.001.
			IncrementJogDistanceCommand = ReactiveCommand.Create(() =>
				JogIncrementInput.SetValue(Math.Min(MaxJogIncrement,
					Math.Round(JogIncrementInput.UserInput.Value + JogIncrementStep, 6))));
			DecrementJogDistanceCommand = ReactiveCommand.Create(() =>
				JogIncrementInput.SetValue(Math.Max(MinJogIncrement,
					Math.Round(JogIncrementInput.UserInput.Value - JogIncrementStep, 6))));
			cleanup_.Add(IncrementJogDistanceCommand);
			cleanup_.Add(DecrementJogDistanceCommand);

			// Offsets and attachment names are copied once, ordered by Index; later changes in the
			// controllers are not reflected in these lists.
			foreach (var offset in workOffsetController.Offsets.Items.OrderBy(x => x.Index))
				availableWorkOffsets_.Add(offset);
			foreach (var attachment in attachmentController.Attachments.Items.OrderBy(x => x.Index.Value))
				availableAttachmentNames_.Add(GetAttachmentDisplayName(attachmentController, attachment));
			// "Machine" comes after all attachments, so it is selected by default only when no
			// attachment matches the default name and the list has no attachments.
			availableAttachmentNames_.Add("Machine");
			ActiveWorkOffset = workOffsetController.GetActiveOffset();
			// Starts on the active offset, or on the first listed one when none is active.
			SelectedWorkOffset = ActiveWorkOffset ?? AvailableWorkOffsets.FirstOrDefault();
			SelectedAttachmentName = AvailableAttachmentNames.FirstOrDefault(
				x => x.CompareLowerNoWhitespace(attachmentController.DefaultAttachmentName))
				?? AvailableAttachmentNames.FirstOrDefault();

			// Activation is offered only when the selected offset's Index differs from the active
			// one's and MDI is enabled. A null active offset counts as different, so selecting
			// index 2 while 1 or nothing is active enables it.
			var activateCommandEnabled = this.WhenAnyValue(
					x => x.SelectedWorkOffset,
					x => x.ActiveWorkOffset,
					(selected, active) => selected != null && selected.Index != active?.Index)
				.CombineLatest(mdiCommand.EnabledObs, (selectionChanged, mdiEnabled) => selectionChanged && mdiEnabled)
				.ObserveOn(SchedulerProvider.Dispatcher);
			ActivateWorkOffsetCommand = ReactiveCommand.Create(() =>
				mdiCommand.Execute(new MachineMdiCommand(
					SelectedWorkOffset.Name,
					120000,
					true,
					true)),
				activateCommandEnabled);
			cleanup_.Add(ActivateWorkOffsetCommand);

			// Zeroing needs only a selection and MDI; ZeroAxes also exits when there are no active
			// axes.
			var zeroAllCommandEnabled = this.WhenAnyValue(
					x => x.SelectedWorkOffset,
					(WorkOffset selected) => selected != null)
				.CombineLatest(mdiCommand.EnabledObs, (hasSelection, mdiEnabled) => hasSelection && mdiEnabled)
				.ObserveOn(SchedulerProvider.Dispatcher);
			ZeroAllCommand = ReactiveCommand.Create(() =>
				ZeroAxes(workOffsetController.ActiveAxes, workOffsetController, attachmentController),
				zeroAllCommandEnabled);
			cleanup_.Add(ZeroAllCommand);

			// Maps each incoming offset to the instance in AvailableWorkOffsets with the same
			// Index, falling back to the incoming object, so comparisons with the selection see
			// listed instances where possible.
			workOffsetController.ActiveOffsetObs
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(offset =>
					ActiveWorkOffset = offset == null
						? null
						: AvailableWorkOffsets.FirstOrDefault(x => x.Index == offset.Index) ?? offset)
				.DisposeWith(cleanup_);

			// Selecting the first preset fires the radio-group subscription below, which writes 5
			// into the feed input.
			JogFeedsRadioGroupVm.SelectedValue = availableJogFeeds_.Items.FirstOrDefault();
			// Builds one row per axis, sorted by AxisIndex and bound on the dispatcher;
			// DisposeMany disposes rows as they are removed. The selected offset and attachment
			// are passed as callbacks, so rows always read the current selection.
			axes
				.Connect()
				.Transform(axis => new ManualAxisControlRowVm(
					SchedulerProvider,
					axis,
					() => SelectedWorkOffset,
					() => SelectedAttachmentName,
					workOffsetController,
					attachmentController,
					mdiCommand,
					keyboardController?.Config?.KeyMap), false)
				.Sort(SortExpressionComparer<ManualAxisControlRowVm>.Ascending(row => row.AxisIndex), resetThreshold: 50)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Bind(out axisRows_, resetThreshold: 25)
				.DisposeMany()
				.Subscribe(changes =>
				{
					// ApplyJogFeed reaches only rows that already exist, so new rows get the
					// current feed here; for example, an input of 25 gives 0.25.
					var jogFeedPercentage = JogFeedInput.Value / 100.0;
					foreach (var change in changes)
					{
						if (change.Reason == ListChangeReason.Add)
							change.Item.Current.ActiveFeedPercentage = jogFeedPercentage;
						else if (change.Reason == ListChangeReason.AddRange)
						{
							foreach (var row in change.Range)
								row.ActiveFeedPercentage = jogFeedPercentage;
						}
					}
				})
				.DisposeWith(cleanup_);

			// Radio selection to numeric input. Rounding before the int cast stops a product that
			// lands just below a whole number from being truncated one lower.
			this.WhenAnyValue(x => x.JogFeedsRadioGroupVm.SelectedValue)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(_ =>
				{
					if (!(JogFeedsRadioGroupVm.SelectedValue is DisplayableProxy<double> feedProxy))
						return;
					JogFeedInput.SetValue((int)Math.Round(feedProxy.Value * 100.0));
				})
				.DisposeWith(cleanup_);

			// Numeric input to radio selection and rows. For example, 50 matches the 0.50 preset
			// within 1e-6 and selects it. A value of 30 matches nothing, so the selection is null
			// and every button is cleared explicitly. Either way the fraction goes to every axis
			// row.
			this.WhenAnyValue(x => x.JogFeedInput.Value)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(_ =>
				{
					var percentage = JogFeedInput.Value;
					var jogPercentage = percentage / 100.0;
					var match = availableJogFeeds_.Items
						.OfType<DisplayableProxy<double>>()
						.FirstOrDefault(x => Math.Abs(x.Value - jogPercentage) < 1e-6);
					JogFeedsRadioGroupVm.SelectedValue = match;
					if (match == null && JogFeedsRadioGroupVm.Buttons != null)
					{
						foreach (var radio in JogFeedsRadioGroupVm.Buttons)
							radio.Selected = false;
					}
					ApplyJogFeed(jogPercentage);
				})
				.DisposeWith(cleanup_);

			// Skip(1) drops the current value that WhenAnyValue emits on subscribing, so only
			// later edits are forwarded to the controller.
			JogIncrementInput.UserInput.WhenAnyValue(x => x.Value)
				.Skip(1)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(_ =>
				{
					if (!updatingJogIncrement_)
						SetJogIncrement(JogIncrementInput.UserInput.Value, true);
				})
				.DisposeWith(cleanup_);

			// Controller changes update the input without writing back; zero or negative values
			// are ignored.
			jogController_.WhenAnyValue(x => x.MachineJogIncrement)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(_ =>
				{
					var increment = jogController_.MachineJogIncrement;
					if (increment > 0)
						SetJogIncrement(increment, false);
				})
				.DisposeWith(cleanup_);

			// Pushes a new key map to existing rows; rows created later get the map current at
			// construction.
			if (keyboardController != null)
			{
				keyboardController.WhenAnyValue(x => x.Config)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(config =>
					{
						if (AxisRows == null)
							return;
						foreach (var row in AxisRows)
							row.UpdateShortcutKeys(config?.KeyMap);
					})
					.DisposeWith(cleanup_);
			}
		}

		private void ApplyJogFeed(double percentage)
		{
			// AxisRows is null until the axis pipeline has bound its collection.
			if (AxisRows == null)
				return;
			foreach (var axisRow in AxisRows)
				axisRow.ActiveFeedPercentage = percentage;
		}

		private void SetJogIncrement(double increment, bool updateController)
		{
			// Clamps and rounds to six places, so 1.5 becomes 1.0 and 0.0004 becomes 0.001.
			var value = Math.Round(Math.Max(MinJogIncrement, Math.Min(MaxJogIncrement, increment)), 6);
			updatingJogIncrement_ = true;
			try
			{
				JogIncrementInput.SetValue(value);
			}
			finally
			{
				updatingJogIncrement_ = false;
			}

			// Writes only when the value differs by more than 1e-6, so the controller subscription
			// above does not receive the same value back.
			if (updateController && Math.Abs(jogController_.MachineJogIncrement - value) > 0.000001)
			{
				jogController_.MachineJogIncrement = value;
			}
		}

		private void ZeroAxes(AxisPresenceFlags axes, IWorkOffsetController workOffsetController,
			AttachmentController attachmentController)
		{
			// A missing selection or an empty axis set sends nothing.
			if (SelectedWorkOffset == null || axes == AxisPresenceFlags.None)
				return;

			// The reference tool comes from the attachment chosen in "Measure With"; -1 stands for
			// no attachment.
			var referenceTool = GetReferenceTool(attachmentController, SelectedAttachmentName);
			workOffsetController.Execute(new MachineWorkOffsetCommand(
				SelectedWorkOffset.Index,
				axes,
				referenceTool));
		}

		internal static int GetReferenceTool(AttachmentController controller, string attachmentName)
		{
			// Returns -1 for a missing controller, a blank name, or a name matching no attachment,
			// such as "Machine" unless an attachment shows that name.
			if (controller == null || string.IsNullOrWhiteSpace(attachmentName))
				return -1;

			// Matches on the same display name shown in the list, with exact comparison, so the
			// first attachment whose name equals the selection wins.
			var attachment = controller.Attachments.Items
				.FirstOrDefault(x => GetAttachmentDisplayName(controller, x) == attachmentName);

			return attachment == null ? -1 : controller.GetToolIndex(attachment.Index.Value);
		}

		internal static string GetAttachmentDisplayName(AttachmentController controller, AttachmentParams attachment)
		{
			if (attachment == null)
				return string.Empty;
			var displayName = controller?.GetDisplayName(attachment);
			// Falls back to the index when no display name exists, for example "Attachment 3".
			return string.IsNullOrWhiteSpace(displayName)
				? $"Attachment {attachment.Index.Value}"
				: displayName;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// disposed_ makes repeated calls do nothing; cleanup_ ends every subscription and
			// command added to it, including the axis row pipeline.
			if (disposed_)
				return;
			if (disposing)
			{
				availableJogFeeds_.Dispose();
				JogIncrementSelectionVm.Dispose();
				cleanup_.Dispose();
			}
			disposed_ = true;
		}
	}
}
