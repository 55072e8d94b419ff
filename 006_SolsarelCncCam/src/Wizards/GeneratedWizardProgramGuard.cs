/*
 * Tracks whether the NC program generated from wizard inputs still matches those inputs and the
 * program loaded in the workspace, and whether the inputs may be edited. MarkGenerated records a
 * fingerprint and the expected program path. After that, input changes clear the generated state
 * when a fresh fingerprint differs, and active-document changes clear it when the loaded main file
 * no longer matches. Auto controller run states enable inputs only in Idle. Activate wires all
 * three sources onto the dispatcher scheduler.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards
{
	internal sealed class GeneratedWizardProgramGuard : ReactiveObject, IDisposable
	{
		private readonly ISchedulerProvider schedulerProvider_;
		private readonly ITranslationProvider translator_;
		private readonly MachineNcProgramWorkspace ncWorkspace_;
		private readonly IAutoController autoController_;
		private readonly Func<string> buildFingerprint_;
		private readonly Action<string> setStatusText_;
		/// <summary>
		/// MarkGenerated sets this so that a null active document, seen before the new program
		/// loads, does not clear the generated state; the first non-null document resets it.
		/// </summary>
		private bool awaitingExpectedProgram_;
		private bool disposed_;
		private string lastGeneratedFingerprint_ = string.Empty;
		private string expectedProgramPath_ = string.Empty;
		private bool inputsEnabled_ = true;
		private bool suspendInvalidation_;
		private bool generatedProgramIsCurrent_;

		public bool InputsEnabled
		{
			get => inputsEnabled_;
			private set => this.RaiseAndSetIfChanged( ref inputsEnabled_, value );
		}

		public bool GeneratedProgramIsCurrent
		{
			get => generatedProgramIsCurrent_;
			private set => this.RaiseAndSetIfChanged( ref generatedProgramIsCurrent_, value );
		}

		public GeneratedWizardProgramGuard(
			ISchedulerProvider schedulerProvider,
			ITranslationProvider translator,
			MachineNcProgramWorkspace ncWorkspace,
			IAutoController autoController,
			Func<string> buildFingerprint,
			Action<string> setStatusText )
		{
			schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException( nameof( schedulerProvider ) );
			translator_ = translator ?? throw new ArgumentNullException( nameof( translator ) );
			ncWorkspace_ = ncWorkspace ?? throw new ArgumentNullException( nameof( ncWorkspace ) );
			autoController_ = autoController ?? throw new ArgumentNullException( nameof( autoController ) );
			buildFingerprint_ = buildFingerprint ?? throw new ArgumentNullException( nameof( buildFingerprint ) );
			// Unlike the other arguments, the status callback may be null; every use of it goes
			// through ?.Invoke.
			setStatusText_ = setStatusText;
		}

		public void Activate( IObservable<System.Reactive.Unit> inputChanged, CompositeDisposable disposables )
		{
			if( inputChanged == null ) {
				throw new ArgumentNullException( nameof( inputChanged ) );
			}
			if( disposables == null ) {
				throw new ArgumentNullException( nameof( disposables ) );
			}

			// This local group owns the three subscriptions and is itself added to the caller's
			// group, so they are disposed together.
			CompositeDisposable localDisposables = new CompositeDisposable();
			localDisposables.DisposeWith( disposables );

			autoController_.ProgramRunStateObs
				.StartWith( autoController_.ProgramRunState )
				.ObserveOn( schedulerProvider_.Dispatcher )
				.Subscribe( OnProgramRunStateChanged )
				.DisposeWith( localDisposables );

			inputChanged
				.Skip( 1 )
				.ObserveOn( schedulerProvider_.Dispatcher )
				.Subscribe( _ => InvalidateGeneratedProgramIfNeeded() )
				.DisposeWith( localDisposables );

			ncWorkspace_.WhenAnyValue( x => x.ActiveDocument )
				.ObserveOn( schedulerProvider_.Dispatcher )
				.Subscribe( _ => ReconcileActiveProgram() )
				.DisposeWith( localDisposables );
		}

		/// <summary>
		/// Blocks invalidation while the action runs and resets the flag in finally, even if the
		/// action throws; a null action does nothing.
		/// </summary>
		public void SuppressInvalidation( Action action )
		{
			if( action == null ) {
				return;
			}

			suspendInvalidation_ = true;
			try {
				action();
			} finally {
				suspendInvalidation_ = false;
			}
		}

		/// <summary>
		/// Generation is allowed only when the file handler and inputs are enabled, the inputs are
		/// valid and no current generated program exists; for example, an Idle controller with
		/// nothing generated and both arguments true gives true.
		/// </summary>
		public bool CanGenerate( bool fileHandlerEnabled, bool inputsValid )
		{
			return fileHandlerEnabled && InputsEnabled && !GeneratedProgramIsCurrent && inputsValid;
		}

		public void MarkGenerated( string programPath )
		{
			// The fingerprint is taken when this runs, so later input changes are compared against
			// the inputs as they were at generation time.
			lastGeneratedFingerprint_ = buildFingerprint_() ?? string.Empty;
			expectedProgramPath_ = programPath ?? string.Empty;
			awaitingExpectedProgram_ = true;
			GeneratedProgramIsCurrent = true;
		}

		public void ClearGenerated()
		{
			expectedProgramPath_ = string.Empty;
			awaitingExpectedProgram_ = false;
			GeneratedProgramIsCurrent = false;
		}

		private void ReconcileActiveProgram()
		{
			if( !GeneratedProgramIsCurrent ) {
				return;
			}

			NcProgram program = ncWorkspace_.ActiveDocument;
			// While awaiting the expected program, a null document is treated as the gap before it
			// loads; otherwise an unloaded program clears the generated state.
			if( program == null ) {
				if( awaitingExpectedProgram_ ) {
					return;
				}
				ClearGeneratedForProgramChange();
				return;
			}

			awaitingExpectedProgram_ = false;
			string activePath = program.InterpMainFile?.File?.FileName;
			// The comparison ignores case, and a missing main-file name never matches, so it
			// clears the generated state.
			if( ProgramPathsEqual( expectedProgramPath_, activePath ) ) {
				return;
			}
			ClearGeneratedForProgramChange();
		}

		private void ClearGeneratedForProgramChange()
		{
			ClearGenerated();
			setStatusText_?.Invoke( translator_.Translate( "Generate required." ) );
		}

		internal static bool ProgramPathsEqual( string expectedPath, string activePath )
		{
			// A null or blank path on either side returns false, so (null, null) is unequal and an
			// unknown path never counts as a match.
			if( string.IsNullOrWhiteSpace( expectedPath ) || string.IsNullOrWhiteSpace( activePath ) ) {
				return false;
			}
			return string.Equals( expectedPath, activePath, StringComparison.OrdinalIgnoreCase );
		}

		private void SetInputsEnabled( bool enabled )
		{
			InputsEnabled = enabled;
			// Re-enabling rechecks the fingerprint to catch input changes made while inputs were
			// disabled, because the check returns early whenever inputs are off.
			if( enabled ) {
				InvalidateGeneratedProgramIfNeeded();
			}
		}

		private void InvalidateGeneratedProgramIfNeeded()
		{
			if( suspendInvalidation_ || !InputsEnabled || !GeneratedProgramIsCurrent ) {
				return;
			}

			string currentFingerprint = buildFingerprint_() ?? string.Empty;
			// The comparison is ordinal, so any character difference in the fingerprint counts as
			// an input change.
			if( string.Equals( lastGeneratedFingerprint_, currentFingerprint, StringComparison.Ordinal ) ) {
				return;
			}

			ClearGenerated();
			setStatusText_?.Invoke( translator_.Translate( "Generate required." ) );
			// After the state is cleared, an active program whose metadata marks it as a
			// single-use wizard is unloaded.
			UnloadActiveProgramIfSingleUseWizard( ncWorkspace_ );
		}

		public static bool ActiveProgramIsSingleUseWizard( MachineNcProgramWorkspace ncWorkspace )
		{
			// Returns true only if some WizardProgramMetaData entry has SingleUseWizard set; a
			// null anywhere along the chain gives false.
			return ncWorkspace?.ActiveDocument?.PostMetaData?.MetaData?
				.OfType<WizardProgramMetaData>()
				.Any( x => x.SingleUseWizard ) == true;
		}

		public static void UnloadActiveProgramIfSingleUseWizard( MachineNcProgramWorkspace ncWorkspace )
		{
			if( ActiveProgramIsSingleUseWizard( ncWorkspace ) ) {
				ncWorkspace.UnloadProgram();
			}
		}

		public void Dispose()
		{
			// Repeat calls return early; the subscriptions live in the disposables passed to
			// Activate, not here.
			if( disposed_ ) {
				return;
			}

			disposed_ = true;
		}

		/// <summary>
		/// Only the Idle run state enables inputs; a null transition disables them.
		/// </summary>
		private void OnProgramRunStateChanged( AutoControlRunStateTransition state ) => SetInputsEnabled( state?.CurrentState == AutoControlRunState.Idle );
	}
}
