/*
 * Runs the command that writes machine config files for the workspace's active document, and
 * reports whether that command can run. Enabled tracks whether an active document exists, through
 * a published observable that is connected once in the constructor and released on Dispose.
 * Execute asks for a destination folder and builds the overlay chain from the active document. It
 * then resolves build variants against the current options and stops with an error dialog if the
 * resolved components claim conflicting GPIO pins. Otherwise it hands the resolved config to the
 * generator.
 */
using Solsarel.Cnc.Configuration.Commands;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Reactive;
using Solsarel.Core.Workspace;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Solsarel.Cnc.Configuration.Commands
{
	public class GenerateMachineConfigFilesCommandHandler
		: ReactiveObject, ICommandHandler<GenerateMachineConfigFilesCommand>
	{
		private bool disposed_ = false;

		private readonly ISchedulerProvider schedulerProvider_;
		private readonly IWorkspace<FileSerializableImmutable<MachineMainConfig>> workspace_;
		private readonly IDialogService dialogService_;
		private readonly IMachineMainConfigGenerator configGenerator_;
		private readonly MachineMainConfigFactory factory_;
		private readonly IGenerateOptionsSource optionsSource_;

		public IObservable<bool> EnabledObs
		{
			get;
			private set;
		}

		private bool enabled_ = false;
		public bool Enabled
		{
			get { return enabled_; }
			private set { this.RaiseAndSetIfChanged(ref enabled_, value); }
		}

		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

		public GenerateMachineConfigFilesCommandHandler(
			ISchedulerProvider schedulerProvider,
			IWorkspace<FileSerializableImmutable<MachineMainConfig>> workspace,
			IDialogService dialogService,
			IMachineMainConfigGenerator configGenerator,
			MachineMainConfigFactory factory,
			IGenerateOptionsSource optionsSource)
		{
			schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
			workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
			dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
			configGenerator_ = configGenerator ?? throw new ArgumentNullException(nameof(configGenerator));
			factory_ = factory ?? throw new ArgumentNullException(nameof(factory));
			optionsSource_ = optionsSource ?? throw new ArgumentNullException(nameof(optionsSource));

			// StartWith emits the current document at once, so Enabled is correct before any
			// change arrives; the Do step copies each emitted value into the Enabled property.
			var enabledBaseObs = this.WhenAnyValue(x => x.workspace_.ActiveDocument)
				.ObserveOn(schedulerProvider_.Immediate)
				.StartWith(workspace_.ActiveDocument)
				.Select(x => (x != null))
				.Do((notnull) => Enabled = notnull);

			// Publish with Enabled (still false here) shares one upstream subscription and gives
			// each new EnabledObs subscriber the latest value first; nothing flows and Enabled
			// never updates until Connect runs.
			var cleanupObs = enabledBaseObs
				.Publish(Enabled);

			EnabledObs = cleanupObs;

			cleanup_.Add(cleanupObs.Connect());
		}

		public void Execute(GenerateMachineConfigFilesCommand command)
		{
			if (command == null)
				return;

			var folderDlgResult = dialogService_.ShowFileDialog(
				new DialogDescriptorFiles("Select Destination Folder", null, FileDialogType.Folder, null));

			if (folderDlgResult is null || folderDlgResult.Result == DialogResult.Cancel)
				return;

			var overlayChain = new OverlayedMachineMainConfig(factory_);
			overlayChain.BuildFromTop(workspace_.ActiveDocument);

			// Null when no option set is selected, because the null-conditional skips both
			// conversions.
			var opts = optionsSource_.GetCurrent()?.ToFlashOpts().ToList();
			var resolved = VariantResolver.Resolve(overlayChain.OverlayedConfig, opts);

			// Checked before Generate, so a specification with conflicts writes no files; each
			// conflict's text becomes one line of the dialog detail.
			var conflicts = GpioClaimConflictDetector.Detect(resolved.Components);
			if (conflicts.Count > 0)
			{
				dialogService_.ShowMessageDialog(
					new DialogDescriptorOkMessageBox(
						"GPIO Pin Conflicts",
						"The selected build specification produces conflicting GPIO claims. Generation aborted.",
						string.Join(Environment.NewLine, conflicts.Select(c => c.ToString())),
						"Error"));
				return;
			}

			// Only the first selected path is used as the output root.
			configGenerator_.Generate(resolved, folderDlgResult.Paths.First(), "./systemnc/", opts);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed_ flag makes repeat calls no-ops; the subscription is released only when
		/// called with disposing true, as Dispose() does.
		/// </summary>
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
	}
}
