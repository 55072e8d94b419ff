/*
 * Exports the active plasma technology document as SheetCam tool files. The files go into a folder
 * named after the plasma's manufacturer and model, under the path the user picks, with one file
 * per cut-setting table. The constructor watches the workspace's active document to drive Enabled
 * and EnabledObs on the dispatcher. The published observable is connected at once, and its
 * connection is held in cleanup_ until Dispose. Execute writes one laser tool section per cut
 * setting, then one marker tool section per matching attachment, numbered by a shared running
 * counter. Failures while writing are shown in a message dialog instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using ReactiveUI;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using Solsarel.Core.Workspace;
using Solsarel.Tech.Plasma;

namespace Solsarel.SheetCam
{
	public class ExportSheetCamToolsCommandHandler : ReactiveObject, ICommandHandler<ExportSheetCamToolsCommand>, IDisposable
	{
		#region Constructor and private/protected components

		public ExportSheetCamToolsCommandHandler(ISchedulerProvider schedulerProvider, IDialogService dialogService,
			IUnitDetailProvider unitDetailProvider,
			IWorkspace<PlasmaTechRepository> workspace, AttachmentController attachmentController)
		{
			this.schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
			this.dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
			this.unitDetailProvider_ = unitDetailProvider ?? throw new ArgumentNullException(nameof(unitDetailProvider));
			this.workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
			this.attachmentController_ = attachmentController ?? throw new ArgumentNullException(nameof(attachmentController));

			// Publish seeds the shared sequence with the current Enabled value (false at
			// construction), so late subscribers get the latest state at once. The Do side effect
			// runs once per change rather than once per subscriber.
			var enabledObs = this.WhenAnyValue(x => x.workspace_.ActiveDocument)
				.ObserveOn(schedulerProvider_.Dispatcher)
				.Select(x => x != null)
				.Do(en => this.Enabled = en)
				.Publish(this.Enabled);
			this.EnabledObs = enabledObs;

			// Without Connect, the pipeline never runs and Enabled stays false. The connection is
			// released when cleanup_ is disposed.
			this.cleanup_.Add(enabledObs.Connect());
		}

		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

		/// <summary>
		/// Limits the save dialog to the ".tools" extension.
		/// </summary>
		private static readonly FileExtensionDescriptor FileDescriptor = new FileExtensionDescriptor("Sheetcam Tool File", new List<string> { ".tools" });

		#endregion

		#region ICommandHandler implementation

		public void Execute(ExportSheetCamToolsCommand command)
		{
			// Execute can be called directly, so the document is checked again here even though
			// Enabled already tracks it.
			if (workspace_.ActiveDocument == null) return;
			var dialogResult = dialogService_.ShowFileDialog(new DialogDescriptorFiles(
				"Export SheetCam Tool Files ",
				FileDescriptor, FileDialogType.SaveFileDialog));

			// A null result or Cancel ends the export without writing anything.
			if ((dialogResult == null) || (dialogResult.Result == DialogResult.Cancel)) return;
			// The chosen path is used as a parent directory, not as the output file. Picking
			// "out/x.tools" yields the folder "out/x.tools/abcco_xyz1/" for manufacturer "Abc Co"
			// and name "Xyz 1".
			var fileNameRoot = dialogResult.Paths.First();

			try
			{
				var plasma = workspace_.ActiveDocument;

				var directoryPath = BuildRootToolFileName(fileNameRoot, plasma);
				// If the manufacturer or name is blank, the root is an empty string.
				// CreateDirectory then throws ArgumentException, which the catch below reports.
				if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
				// Millimetres are the target unit for attachment feed rates and heights.
				var metricVsMachine = unitDetailProvider_.GetUnitByAbbreviation("mm");

				foreach (var ctd in plasma.CutSettingTables.Entities.Items)
				{
					// The counter restarts for each table, so every file's sections begin at
					// Tool0.
					var toolCount = 0;
					var toolFileName = BuildToolFileName(directoryPath, ctd);
					var sb = new StringBuilder();
					foreach (var cutSetting in ctd.CutSettings.Entities.Items)
					{
						// The counter is passed by ref, so each builder call advances it and the
						// marker sections continue the numbering after the cut settings.
						var toolString = BuildPlasmaToolString(ref toolCount, plasma, ctd, cutSetting);
						sb.AppendLine(toolString);
					}

					// The same matching attachments are appended to every table's file.
					foreach (var a in attachmentController_.Attachments.Items)
					{
						var displayName = attachmentController_.GetDisplayName(a);
						if(displayName.CompareLowerNoWhitespace("Scriber") || displayName.CompareLowerNoWhitespace("Marker"))
						{
							// This factor converts from the linear unit of the attachment's offset
							// to millimetres.
							var machineToMeteric = a.Offset.Value.LinearUnits.GetConversionTo(metricVsMachine);
							var toolString = BuildMarkingToolString(a, displayName, ref toolCount, machineToMeteric);
							sb.AppendLine(toolString);
						}
					}

					// Each file ends with a pathRules section after all tool sections.
					sb.AppendLine("[pathRules]");
					sb.AppendLine("GlobalRule=-1");
					// An existing file of the same name is overwritten.
					File.WriteAllText(toolFileName, sb.ToString());
				}

				// Success is reported only after every table is written. An exception midway
				// leaves the files already written in place.
				dialogService_.ShowMessageDialog(new DialogDescriptorOkMessageBox(
					"SheetCam Tools Exported Successfully...",
					"You must reload the chosen tool file in SheetCam for changes to take effect."));
			}
			catch (Exception ex)
			{
				dialogService_.ShowMessageDialog(new DialogDescriptorOkMessageBox("Error!", "Unable to export tool files:\r\n" + ex.Message,
					$"Inner Exception: {ex.InnerException}", "Error"));
			}
		}

		/// <summary>
		/// Strips whitespace and lowercases both parts, so "Abc Co" and "Xyz 1" give
		/// "{root}/abcco_xyz1/". The result is empty when either part is blank.
		/// </summary>
		private static string BuildRootToolFileName(string directoryPath, PlasmaTechRepository plasma)
		{
			var plasmaManufacturer = plasma.Description.Manufacturer.RemoveWhiteSpace().ToLowerInvariant();
			var plasmaName = plasma.Description.Name.RemoveWhiteSpace().ToLowerInvariant();

			if (string.IsNullOrWhiteSpace(plasmaManufacturer) || string.IsNullOrWhiteSpace(plasmaName)) return string.Empty;
			return $"{directoryPath}/{plasmaManufacturer}_{plasmaName}/";
		}


		/// <summary>
		/// Joins the whitespace-stripped, lowercased table attributes in a fixed order before
		/// NormalizeForFileName. For example, name "Mild 65A", material "Steel", gases "Air"/"Air",
		/// process "Std" and unit "mm" give "mild65a_steel_air_air_std_mm.tools".
		/// </summary>
		private string BuildToolFileName(string fileNameRoot, CutSettingTable ct)
		{
			var name = ct.Name.RemoveWhiteSpace().ToLowerInvariant();
			var material = ct.Material.Name.RemoveWhiteSpace().ToLowerInvariant();
			var unitType = ct.LengthUnit.Abbreviation.RemoveWhiteSpace().ToLowerInvariant();
			var plasmaGas = ct.PlasmaGas.Abbreviation.RemoveWhiteSpace().ToLowerInvariant();
			var shieldGas = ct.ShieldGas.Abbreviation.RemoveWhiteSpace().ToLowerInvariant();
			var process = ct.PlasmaProcess.Name.RemoveWhiteSpace().ToLowerInvariant();
			var toolFileName =
				$"{fileNameRoot}/{FormattableString.Invariant($"{name}_{material}_{plasmaGas}_{shieldGas}_{process}_{unitType}").NormalizeForFileName('_')}.tools";
			return toolFileName;
		}

		/// <summary>
		/// Converts table lengths with ConversionToBase and writes one LaserTool section using
		/// backslash-escaped spaces in its keys. CutFeed supplies both the plunge and feed rates.
		/// The counter is incremented after the section is built.
		/// </summary>
		private string BuildPlasmaToolString(ref int toolCount, PlasmaTechRepository plasma, CutSettingTable ct, CutSetting s)
		{
			var lengthUnitVsMachineCoefficient = ct.LengthUnit.ConversionToBase;
			var sb = new StringBuilder();
			var pierceHeight = s.PierceHeight * lengthUnitVsMachineCoefficient;
			var cutHeight = s.CutHeight * lengthUnitVsMachineCoefficient;
			// Pierce height is kept above cut height. With cut 1.5 and pierce 1.5 (or less),
			// pierce becomes 1.51, written as "1.51" by F2.
			if (pierceHeight <= cutHeight) pierceHeight = cutHeight + 0.01;

			// Section indices are zero-based, while the Tool Number line below is one-based, so
			// Tool0 carries Tool Number=1.
			sb.AppendLine(FormattableString.Invariant($"[Tool{toolCount}]"));
			sb.AppendLine("Type=LaserTool");
			sb.AppendLine(FormattableString.Invariant($"Name=Plasma {ct.Name.ToUpperInvariant()},{s.Current}A,{s.MaterialThickness}{ct.LengthUnit.Abbreviation},{ct.Material.Abbreviation.ToUpperInvariant()},Q{s.Quality}"));
			sb.AppendLine("Comment=");
			sb.AppendLine(FormattableString.Invariant($"Tool\\ Number={toolCount + 1}"));
			sb.AppendLine(FormattableString.Invariant($"Kerf\\ width={s.Kerf * lengthUnitVsMachineCoefficient:F2}"));
			sb.AppendLine(FormattableString.Invariant($"Plunge\\ rate={s.CutFeed * lengthUnitVsMachineCoefficient:F2}"));
			sb.AppendLine(FormattableString.Invariant($"Pierce\\ delay={s.PierceDelay}"));
			sb.AppendLine(FormattableString.Invariant($"Pause\\ at\\ end\\ of\\ cut=0"));
			sb.AppendLine("Wiggle\\ length=0");
			sb.AppendLine(FormattableString.Invariant($"Pierce\\ height={pierceHeight:F2}"));
			sb.AppendLine(FormattableString.Invariant($"Cut\\ height={cutHeight:F2}"));
			// The cut setting's voltage is written under the Power key.
			sb.AppendLine(FormattableString.Invariant($"Power={s.Voltage}"));
			sb.AppendLine(FormattableString.Invariant($"Feed\\ rate={s.CutFeed * lengthUnitVsMachineCoefficient:F2}"));
			toolCount++;
			return sb.ToString();
		}

		/// <summary>
		/// Builds a MarkerTool section from attachment parameters. Feed, plunge and height are
		/// scaled to millimetres, and the dwell values are written unscaled. A Custom subsection
		/// records the attachment index and Z usage.
		/// </summary>
		private string BuildMarkingToolString(AttachmentParams att, string displayName, ref int toolCount, double machineToMetric)
		{
			var sb = new StringBuilder();
			sb.AppendLine(FormattableString.Invariant($"[Tool{toolCount}]"));
			sb.AppendLine("Type=MarkerTool");
			sb.AppendLine(FormattableString.Invariant($"Name={displayName}"));
			sb.AppendLine("Comment=");
			sb.AppendLine(FormattableString.Invariant($"Tool\\ Number={toolCount + 1}"));
			// The fixed diameter 0.254 is written as "0.25" by the F2 format.
			sb.AppendLine(FormattableString.Invariant($"Diameter={0.254:F2}"));
			sb.AppendLine(FormattableString.Invariant($"Plunge\\ rate={att.PlungeFeedRate.Value * machineToMetric:F2}"));
			sb.AppendLine(FormattableString.Invariant($"Start\\ delay={att.OnDwell.Value}"));
			sb.AppendLine(FormattableString.Invariant($"Pause\\ at\\ end\\ of\\ cut={att.OffDwell.Value}"));
			sb.AppendLine(FormattableString.Invariant($"Wiggle\\ length=0"));
			sb.AppendLine(FormattableString.Invariant($"Pierce\\ Height=0"));
			sb.AppendLine(FormattableString.Invariant($"Cut\\ Height={att.OperationalHeight.Value * machineToMetric:F2}"));
			sb.AppendLine(FormattableString.Invariant($"Pierce\\ type=0"));
			sb.AppendLine(FormattableString.Invariant($"Feed\\ rate={att.FeedRate.Value * machineToMetric:F2}"));
			sb.AppendLine(FormattableString.Invariant($"[Tool{toolCount}/Custom]"));
			sb.AppendLine(FormattableString.Invariant($"Attachment\\ Number={att.Index.Value}"));
			// One lookup feeds both Z lines, so they always carry the same 1 or 0.
			var usesZ = attachmentController_.GetUsesZ(att.Index.Value) ? 1 : 0;
			sb.AppendLine(FormattableString.Invariant($"Uses\\ Z\\ Axis={usesZ}"));
			sb.AppendLine(FormattableString.Invariant($"Requires\\ Z\\ Reference={usesZ}"));
			toolCount++;

			return sb.ToString();
		}
		#endregion

		#region IDisposable and impl

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed_ flag makes repeated calls no-ops. Only an explicit Dispose releases the
		/// enabled-state subscription.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed_)
			{
				if (disposing)
				{
					this.cleanup_.Dispose();
				}
				disposed_ = true;
			}
		}

		private bool disposed_ = false;

		#endregion

		#region Observables and observable backing fields

		/// <summary>
		/// Emits the current enabled state on subscribe and then each change of active document.
		/// </summary>
		public IObservable<bool> EnabledObs { get; }

		/// <summary>
		/// RaiseAndSetIfChanged raises a property change only when the value actually differs.
		/// </summary>
		public bool Enabled
		{
			get => enabled_;
			protected set => this.RaiseAndSetIfChanged(ref enabled_, value);
		}

		#endregion

		#region Fields

		private readonly ISchedulerProvider schedulerProvider_;
		private readonly IDialogService dialogService_;
		private readonly IWorkspace<PlasmaTechRepository> workspace_;
		private readonly AttachmentController attachmentController_;
		private readonly IUnitDetailProvider unitDetailProvider_;
		private bool enabled_ = false;

		#endregion
	}
}
