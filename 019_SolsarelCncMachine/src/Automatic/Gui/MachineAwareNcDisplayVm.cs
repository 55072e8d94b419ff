/*
 * Hosts the 3D NC display for a machine, building graphic, code-listing and statistics child view
 * models over one shared NC workspace and keeping them in step with machine state. The constructor
 * seeds render scales, tilt-head geometry and the tilt-kinematics flag from current values.
 * Activation then subscribes to the active document, to selection changes in both directions, to
 * live tool position, to unit and axis changes, to a tilt digital output and to tool-change
 * events. Every subscription is tied to the activation's disposables, so deactivation tears them
 * down. Derived classes add their own subscriptions through the Activated hook, which runs last.
 */
using System;
using System.Linq;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using Serilog;
using Bellefen.Core;
using DynamicData;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
	using NcGraphicDisplayVm = Solsarel.Cnc.Interp.Gui.NcGraphicDisplayVm;
	using NcCodeDisplayVm = Solsarel.Cnc.Interp.Gui.NcCodeDisplayVm;
	using NcUserInteractionService = Solsarel.Cnc.Interp.Gui.NcUserInteractionService;
	using NcRenderSettings = Solsarel.Cnc.Interp.Gui.NcRenderSettings;
	using NcTiltKinematicsProfile = Solsarel.Cnc.Interp.Gui.NcTiltKinematicsProfile;
	using INcRenderMetadataResolver = Solsarel.Cnc.Interp.Gui.INcRenderMetadataResolver;
	using ISchedulerProvider = Solsarel.Core.Reactive.ISchedulerProvider;
	using ITranslationProvider = Solsarel.Core.Translation.ITranslationProvider;
	using VmBase = Solsarel.Core.Gui.VmBase;
	using MenuGroupVm = Solsarel.Core.Gui.MenuGroupVm;
	using NcProgram = Solsarel.Cnc.Interp.NcProgram;
	using IPositionProvider = Solsarel.Cnc.Machine.Pose.IPositionProvider;
	using AxisPresenceFlags = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;
	using DualUnitPosition = Solsarel.Cnc.Machine.Pose.DualUnitPosition;
	using CurrentCommandsVm = Solsarel.Cnc.Machine.Pose.Gui.CurrentCommandsVm;
	using UnitDetail = Solsarel.Core.Units.UnitDetail;
	using AttachmentController = Solsarel.Cnc.Machine.Attachments.AttachmentController;
	using TiltHeadController = Solsarel.Cnc.Machine.Attachments.TiltHeadController;
	using TiltHeadConfig = Solsarel.Cnc.Machine.Attachments.TiltHeadConfig;
	using ProbeOffsetController = Solsarel.Cnc.Machine.Probing.ProbeOffsetController;
	using IToolChangeController = Solsarel.Cnc.Machine.Tooling.IToolChangeController;
	using NcInterpCode = Solsarel.Cnc.Interp.NcInterpCode;
	using NcSelection = Solsarel.Cnc.Interp.Gui.NcSelection;
	using INcProgramWorkspace = Solsarel.Cnc.Interp.INcProgramWorkspace;
	using Position = Solsarel.Core.Numeric.Position;

	/// <summary>
	/// The standard view model for 3D NC program display.
	/// </summary>
	public class MachineAwareNcDisplayVm : VmBase
	{
		// The XR tilt kinematics switch drives digital output 31. Until
		// that mirrored DOUT state arrives, keep the ordinary rigid-tool
		// fallback visible so the operator sees the current/default tool pose.
		private const int TILT_KINEMATICS_DOUT_INDEX = 31;

		public MenuGroupVm NcDisplayMenuVm { get; }
		public NcGraphicDisplayVm NcGraphicDisplayVm { get; }
		public NcCodeDisplayVm NcCodeDisplayVm { get; }
		public MachineNcStatisticsVm NcStatisticsVm { get; }
		private readonly IPositionProvider positionProvider_;
		private readonly INcProgramWorkspace ncWorkspace_;
		private readonly NcUserInteractionService ncUserInteractionService_;

		/// <summary>
		/// This class only ever sets this to true, once the active document has interpreted code,
		/// and never hides the panel again.
		/// </summary>
		private bool ncCodeVisible_;
		public bool NcCodeVisible { get=> ncCodeVisible_; protected set => this.RaiseAndSetIfChanged(ref ncCodeVisible_, value); }

		public CurrentCommandsVm CurrentCommandsVm { get; }

		// ── Derived view model ────────────────────────────────────────────────

		/// <summary>Hook for derived classes to attach additional subscriptions.</summary>
		protected virtual void Activated(CompositeDisposable disposables) { }

		// ── Construction ──────────────────────────────────────────────────────

		public MachineAwareNcDisplayVm(
			ISchedulerProvider      schedulerProvider,
			ITranslationProvider    translator,
			IPositionProvider       positionProvider,
			ICycleTimeProvider      cycleTimeProvider,
			INcProgramWorkspace     ncWorkspace,
			NcUserInteractionService ncUserInteractionService,
			bool                    rotaryInverted,
			NcRenderSettings        renderSettings         = null,
			AttachmentController    attachmentController   = null,
			IToolChangeController   toolChangeController   = null,
			ProbeOffsetController   probeController        = null,
			INcRenderMetadataResolver renderMetadataResolver = null,
			TiltHeadController      tiltHeadController     = null,
			MotionStatusTopic       motionStatus           = null)
			: base(schedulerProvider, translator)
		{
			// These fields are assigned before any child setup because the later scale helpers
			// read positionProvider_.
			positionProvider_ = positionProvider
				?? throw new ArgumentNullException(nameof(positionProvider));
			ncWorkspace_ = ncWorkspace
				?? throw new ArgumentNullException(nameof(ncWorkspace));
			ncUserInteractionService_ = ncUserInteractionService
				?? throw new ArgumentNullException(nameof(ncUserInteractionService));

			// ── Child view models ──────────────────────────────────────────

			NcGraphicDisplayVm = new NcGraphicDisplayVm(
				schedulerProvider, translator,
				ncWorkspace,
				rotaryInverted,
				renderSettings,
				renderMetadataResolver ?? new MachineNcRenderMetadataResolver(attachmentController, probeController));

			NcCodeDisplayVm = new NcCodeDisplayVm(
				schedulerProvider, translator, ncWorkspace, null);

			NcStatisticsVm = new MachineNcStatisticsVm(
				schedulerProvider, translator,
				cycleTimeProvider,
				ncWorkspace);

			// Align 3D geometry and DRO with the configured linear unit.
			NcGraphicDisplayVm.ToolModelScale =
				GetMmModelScale(positionProvider_.InterpLinearUnit);
			// This scale is recomputed whenever the interpreter unit changes after activation;
			// until then it reflects the unit at construction time.
			NcGraphicDisplayVm.MachineToRenderLinearScale =
				GetMachineToRenderScale(positionProvider_.InterpLinearUnit);
			// XR tilt visuals are meaningful only when both A and C are enabled.
			NcGraphicDisplayVm.HasXrTiltAxes            =
				HasXrTiltAxes(positionProvider_.ActiveAxes);
			// Yields null unless both A and C axes are present, a tilt-head config exists and the
			// machine unit is known.
			NcGraphicDisplayVm.TiltKinematicsProfile    =
				CreateTiltKinematicsProfile(
					tiltHeadController?.TiltHeadConfig,
					positionProvider_.MachineLinearUnit,
					positionProvider_.ActiveAxes);
			// A null motionStatus gives false, so the rigid-tool fallback stays in effect.
			NcGraphicDisplayVm.TiltKinematicsEnabled    =
				GetTiltKinematicsEnabled(motionStatus);

			// ── Wire-up ────────────────────────────────────────────────────

			this.WhenActivated(disposables =>
			{
				// A flag local to each activation that blocks the echo when a graphic selection
				// writes the code selection back. The Where filter runs before ObserveOn, so it is
				// evaluated during the synchronous assignment while the flag is still set.
				bool updatingCodeSelection = false;

				// Title and NC code visibility track the current document.
				this.WhenAnyValue(x => x.ncWorkspace_.ActiveDocument)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(doc =>
					{
						// Any missing link in the chain yields null, which falls through to the
						// "No Program Loaded" title; otherwise only the file name is shown,
						// without its directory.
						string name = doc?.InterpMainFile?.File?.FileName;

						if( string.IsNullOrWhiteSpace( name ) )
							Title = Translator.Translate("No Program Loaded");
						else
							Title = Path.GetFileName( name);

						// Show the code panel automatically once the document has interpreted code.
						if( doc != null && doc.InterpCode != NcInterpCode.None )
							NcCodeVisible = true;

					}).DisposeWith(disposables);

				// Reflect code-editor selection in the 3D graphic display.
				this.WhenAnyValue(x => x.NcCodeDisplayVm.SelectedIndex)
					.Where(_ => !updatingCodeSelection)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(index =>
					{
						// While the workspace is locked, moving the code cursor leaves the graphic
						// selection unchanged.
						if( ncWorkspace_.Locked)
							return;

						NcGraphicDisplayVm.SelectEntityFromBlockIndex(index);

					}).DisposeWith(disposables);

				// Reflect graphic selection (click/rubber-band) in code editor and
				// expose it through the shared NC interaction service.
				this.WhenAnyValue(x => x.NcGraphicDisplayVm.UserSelection)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(selection =>
					{
						updatingCodeSelection = true;
						try
						{
							// A null selection or a selection without a block clears the code
							// selection with -1.
							NcCodeDisplayVm.SelectedIndex = selection?.Block?.LineNumber ?? -1;
						}
						finally
						{
							updatingCodeSelection = false;
						}

						// This runs after the code index is updated, so other consumers of the
						// interaction service see the selection after the listing has moved.
						ncUserInteractionService_.UserNcSelection = selection;

					}).DisposeWith(disposables);

				// Active tool live-position marker.
				positionProvider_.RelativePositionObs
					.Sample(TimeSpan.FromMilliseconds(100))
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(pos => NcGraphicDisplayVm.ActiveToolPosition = pos.InterpPosition)
					.DisposeWith(disposables);

				// Keeps the tool-model scale and the machine-to-render scale matched when the
				// interpreter switches units, e.g. from mm to in.
				positionProvider_.InterpLinearUnitObs
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(unit =>
					{
						NcGraphicDisplayVm.ToolModelScale =
							GetMmModelScale(unit);
						NcGraphicDisplayVm.MachineToRenderLinearScale =
							GetMachineToRenderScale(unit);
					})
					.DisposeWith(disposables);

				// Without a tilt-head controller, a single null config still lets CombineLatest
				// emit, so the profile resolves to null.
				var tiltConfigObs = tiltHeadController == null
					? Observable.Return<TiltHeadConfig>(null)
					: tiltHeadController
						.WhenAnyValue(x => x.TiltHeadConfig);

				// StartWith supplies the current axes, so a profile is computed as soon as the
				// config stream produces its first value.
				positionProvider_.ActiveAxesObs
					.StartWith(positionProvider_.ActiveAxes)
					.CombineLatest(
						tiltConfigObs,
						(axes, config) => new
						{
							Axes   = axes,
							Config = config
						})
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(state =>
					{
						NcGraphicDisplayVm.HasXrTiltAxes =
							HasXrTiltAxes(state.Axes);
						NcGraphicDisplayVm.TiltKinematicsProfile =
							CreateTiltKinematicsProfile(
								state.Config,
								positionProvider_.MachineLinearUnit,
								state.Axes);
					})
					.DisposeWith(disposables);

				// Both the tilt-head controller and the motion status are needed; otherwise the
				// constructor's value is never updated.
				if(tiltHeadController != null && motionStatus != null)
				{
					// AutoRefresh re-emits the collection when any output's Value changes,
					// ToCollection gives a full snapshot, and DistinctUntilChanged passes on only
					// actual flips.
					motionStatus.DigitalOutputs.Connect()
						.AutoRefresh(x => x.Value)
						.ToCollection()
						.Select(outputs =>
						{
							// Skip(31).FirstOrDefault picks the 32nd output; with 31 or fewer
							// outputs it yields null, read as disabled.
							var signal = outputs
								.Skip(TILT_KINEMATICS_DOUT_INDEX)
								.FirstOrDefault();

							return signal?.Value ?? false;
						})
						.DistinctUntilChanged()
						.ObserveOn(SchedulerProvider.Dispatcher)
						.Subscribe(enabled =>
						{
							NcGraphicDisplayVm.TiltKinematicsEnabled = enabled;
						})
						.DisposeWith(disposables);
				}

				// Active tool number / attachment come from the tool-change controller.
				if(toolChangeController != null)
				{
					toolChangeController.ActiveAttachmentObs
						.ObserveOn(SchedulerProvider.Dispatcher)
						.Subscribe(att =>
						{
							NcGraphicDisplayVm.ActiveAttachmentNumber = att;
						})
						.DisposeWith(disposables);

					toolChangeController.ActiveToolNumberObs
						.ObserveOn(SchedulerProvider.Dispatcher)
						.Subscribe(tool =>
						{
							NcGraphicDisplayVm.ActiveToolNumber = tool;
						})
						.DisposeWith(disposables);

					// Seeds the current tool and attachment directly, so the display has values
					// without waiting for the next emission from the observables.
					NcGraphicDisplayVm.ActiveAttachmentNumber =
						toolChangeController.ActiveAttachment;
					NcGraphicDisplayVm.ActiveToolNumber =
						toolChangeController.ActiveToolNumber;
				}

				// Runs after all base subscriptions, so a derived class's subscriptions share this
				// activation's lifetime.
				Activated(disposables);
			});
		}

		// ── Helpers ───────────────────────────────────────────────────────────

		private static double GetMmModelScale(Solsarel.Core.Units.UnitDetail interpLinearUnit)
		{
			// STL/STEP/tool definitions are authored in millimetres. If the
			// units are in inches, shrink them to the current display scale.
			if(interpLinearUnit?.Abbreviation == "in")
				return 1.0 / 25.4;
			// Any unit other than "in", including a null unit, leaves millimetre models unscaled;
			// for "in" the factor is 1/25.4, about 0.03937.
			return 1.0;
		}

		/// <summary>
		/// Converts native machine DRO units to the active render kinematics units.
		/// </summary>
		private double GetMachineToRenderScale(UnitDetail renderLinearUnit)
		{
			// Falls back to 1.0 when the machine unit is unknown.
			return positionProvider_.MachineLinearUnit?.GetConversionTo(renderLinearUnit) ?? 1.0;
		}

		private static bool GetTiltKinematicsEnabled(
			MotionStatusTopic motionStatus)
		{
			// Reads the same 32nd output as the live subscription; a missing output, a null Value
			// or a null motionStatus all give false.
			return motionStatus?.DigitalOutputs.Items
				.Skip(TILT_KINEMATICS_DOUT_INDEX)
				.FirstOrDefault()?.Value == true;
		}

		internal static bool HasXrTiltAxes(AxisPresenceFlags axes)
		{
			const AxisPresenceFlags tiltAxes =
				AxisPresenceFlags.A | AxisPresenceFlags.C;
			// Both flags must be present: A alone or C alone returns false.
			return (axes & tiltAxes) == tiltAxes;
		}

		private static NcTiltKinematicsProfile CreateTiltKinematicsProfile(
			TiltHeadConfig config,
			UnitDetail machineLinearUnit,
			AxisPresenceFlags axes)
		{
			if(!HasXrTiltAxes(axes) ||
			   config == null ||
			   machineLinearUnit == null)
				return null;

			// The factor comes from Joint1Offset's linear units and is applied to both Joint2
			// offsets below.
			double offsetScale =
				config.Joint1Offset.Value.LinearUnits.GetConversionTo(
					machineLinearUnit);
			// Only the linear units are converted; the angular units are kept as configured.
			Position toolPosition =
				config.ToolPosition.Value
					.GetInNewUnits(
						machineLinearUnit,
						config.ToolPosition.Value.AngularUnits)
					.Position;

			// The tool position is passed reordered and with Y negated: a tool at (1, 2, 3) gives
			// 3, -2, 1.
			return new NcTiltKinematicsProfile(
				config.Joint2SOffset.Value * offsetScale,
				config.Joint2AOffset.Value * offsetScale,
				config.Joint2Alpha.Value,
				toolPosition.Z,
				-toolPosition.Y,
				toolPosition.X);
		}
	}
}
