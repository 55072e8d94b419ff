/*
 * Defines the layout of numbered parameters that a wizard program fills when it finishes, plus the
 * id for each routine. AppendCommit writes the header in order: version, routine id, run id,
 * return code and value count. It updates the counter last. It writes no values itself; valueCount
 * only records how many follow from FirstValueParam.
 */
using System;
using System.Text;

namespace Solsarel.Cnc.Cam.Wizards
{
	internal static class WizardResultScratch
	{
		public const int ProtocolVersion = 1;

		public const int VersionParam = 4700;
		public const int RoutineIdParam = 4701;
		public const int RunIdParam = 4702;
		public const int ReturnCodeParam = 4703;
		public const int ValueCountParam = 4704;
		public const int FirstValueParam = 4705;
		public const int CounterParam = 4799;

		public const int WorkProbeCalibrationRoutineId = 1;
		public const int ProbeLevelSurfaceRoutineId = 2;
		public const int ProbeRectangularTubeRoutineId = 3;
		public const int SingleProbeRoutineId = 4;
		public const int CornerProbeRoutineId = 5;
		public const int ProbeRoundTubeRoutineId = 6;
		public const int ProbeAxisCenterRoutineId = 7;
		public const int ProbeAxisAlignmentRoutineId = 8;
		public const int ProbeRoundTubeStationRoutineId = 9;
		public const int ProbeRectangularTubeStationRoutineId = 10;
		public const int WorkProbeStressRoutineId = 11;

		public static void AppendCommit(StringBuilder sb, int routineId, string returnCode, int valueCount)
		{
			sb.AppendLine(FormattableString.Invariant($"#{VersionParam}={ProtocolVersion}"));
			sb.AppendLine(FormattableString.Invariant($"#{RoutineIdParam}={routineId}"));
			// The run id is the counter plus one, and the counter is then set to that run id, so
			// each commit advances it by one; counter 41 gives run id 42 and leaves the counter at
			// 42.
			sb.AppendLine(FormattableString.Invariant($"#{RunIdParam}=[#{CounterParam} + 1]"));
			// returnCode is a string, so it may be a literal or a G-code expression the controller
			// evaluates.
			sb.AppendLine(FormattableString.Invariant($"#{ReturnCodeParam}={returnCode}"));
			sb.AppendLine(FormattableString.Invariant($"#{ValueCountParam}={valueCount}"));
			sb.AppendLine(FormattableString.Invariant($"#{CounterParam}=#{RunIdParam}"));
		}
	}
}
