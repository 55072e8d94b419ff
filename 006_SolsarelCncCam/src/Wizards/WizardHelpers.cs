/*
 * Holds shared pieces for wizard-generated G-code programs. These are fixed command strings,
 * marker comments that flag requirements of a program, and the startup block that brings a probe
 * into position. It also picks the work offset to use and supplies two formatting extensions. Each
 * Append method writes lines to a caller-owned StringBuilder in the order the controller will run
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Solsarel.Cnc.Machine.Offsets.Work;

namespace Solsarel.Cnc.Cam.Wizards
{
	public static class WizardHelpers
	{
		public const string WizardGuard = "G17 G80 G90 G40 G54 G94";
		public const string ProgramEnd = "M2";
		public const string ChangeToMainAttachment = "M106 P0";
		public const string OpenTubeStabilizer = "M150 P7 Q1";
		public const string CloseTubeStabilizer = "M151 P7 Q1";

		public static void AppendWorkProbeDownRequirement(System.Text.StringBuilder sb)
		{
			sb.AppendLine("(SOLSAREL_WIZARD_REQUIRES_WORK_PROBE_DOWN)");
		}

		public static void AppendSingleUseProgramMarker(System.Text.StringBuilder sb)
		{
			sb.AppendLine("(SOLSAREL_WIZARD_SINGLE_USE)");
		}

		public static void AppendWorkProbeDownRequirement(System.Text.StringBuilder sb, ProbeCycleTarget target)
		{
			if (target?.IsWorkProbe == true)
				AppendWorkProbeDownRequirement(sb);
		}

		public static void AppendProbeStartup(
			System.Text.StringBuilder sb,
			ProbeCycleTarget target,
			bool outputWCommands,
			bool parkWCommands,
			bool useExistingOrigin,
			bool centerlineMoveUsesX,
			string centerlineMoveLabel,
			string wOffsetValue)
		{
			// A work probe only records the start Z, selects its attachment and, if configured,
			// enables it. The early return means none of the W handling below runs for it.
			if (target?.IsWorkProbe == true)
			{
				sb.AppendLine("#<startz>= #<_z>");
				sb.AppendLine($"M106 P{target.AttachmentNumber} L2");
				if (target.EnableMCode > 0)
					sb.AppendLine(target.EnableProbeCommand);

				if (useExistingOrigin)
				{
					string oldCoordinate = centerlineMoveUsesX ? "_x" : "_y";
					string targetWord = centerlineMoveUsesX ? "X" : "Y";

					// The tolerance is 0.001 inch in the active units: 0.0254 under metric and
					// 0.001 under imperial.
					sb.AppendLine("#<centerline_move_tol>=[0.001 * [#<_metric>*25.4 + #<_imperial>]]");
					// The probe re-centres only when the current X or Y is off zero by more than
					// the tolerance. It retracts to machine Z0 (and W0 when parking) before the
					// lateral move, then returns to the start height.
					sb.AppendLine("O<" + centerlineMoveLabel + "> if [ABS[#<" + oldCoordinate + ">] GT #<centerline_move_tol>]");
					sb.AppendLine("    G53 G00 Z0.0");
					if (parkWCommands)
						sb.AppendLine("    G53 G00 W0.0");
					sb.AppendLine("    G00 " + targetWord + "0.0");
					sb.AppendLine("    G00 Z#<startz>");
					sb.AppendLine("O<" + centerlineMoveLabel + "> endif");
				}

				return;
			}

			if (outputWCommands)
			{
				sb.AppendLine("#<workw>=[#[5209 + [#5220 * 20]]*[#<_metric>*25.4 + #<_imperial>]]");
				// The start height is stored as Z plus W plus #<workw>. The final Z move subtracts
				// the same terms after W has moved, so the tool returns to the same combined
				// height.
				sb.AppendLine("#<start_tool_z>= [ #<_z> + #<_w> + #<workw> ]");
				sb.AppendLine("G53 G00 Z0.0");
			}
			else
			{
				sb.AppendLine("#<startz>= #<_z>");
				if (parkWCommands)
					sb.AppendLine("G53 G00 Z0.0");
			}

			// The attachment changes only after the Z retract above, and W is positioned only
			// after the change.
			sb.AppendLine(target.ChangeAttachmentCommand);
			if (outputWCommands)
				sb.AppendLine("G53 G00 W[" + wOffsetValue + "]");
			else if (parkWCommands)
				sb.AppendLine("G53 G00 W0.0");
			if (target.EnableMCode > 0)
				sb.AppendLine(target.EnableProbeCommand);

			if (useExistingOrigin)
			{
				sb.AppendLine(centerlineMoveUsesX ? "G00 X0.0" : "G00 Y0.0");
			}

			if (outputWCommands)
				sb.AppendLine("G00 Z[#<start_tool_z> - #<_w> - #<workw>]");
			else
				sb.AppendLine("G00 Z#<startz>");
		}

		/// <summary>
		/// Prefers the list entry whose index matches the controller's active offset, then index 1,
		/// then the first entry. A null or empty list gives null.
		/// </summary>
		public static WorkOffset SelectActiveWorkOffset(IReadOnlyList<WorkOffset> workOffsets, IWorkOffsetController workOffsetController)
		{
			if (workOffsets == null || workOffsets.Count == 0)
				return null;

			var active = workOffsetController?.GetActiveOffset();
			if (active != null)
			{
				var selected = workOffsets.FirstOrDefault(x => x.Index == active.Index);
				if (selected != null)
					return selected;
			}

			return workOffsets.FirstOrDefault(x => x.Index == 1) ?? workOffsets.FirstOrDefault();
		}

		public static string GetDoubleAsInvariantString(this double value, string format)
		{
			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		public static void ConvertToNewFormat(this Solsarel.Core.Gui.TitledDoubleTextBoxVm vm, double conversion, string abbreviation, string formatString, int precision)
		{
			// The value is read before the units change so that it is converted from the old
			// units; 1.0 with conversion 25.4 becomes 25.4.
			double savedValue = vm.UserInput.Value;
			vm.SetDisplayUnits(abbreviation);
			vm.SetValueFormat(formatString, precision);
			vm.SetValue(savedValue * conversion);
		}
	}
}
