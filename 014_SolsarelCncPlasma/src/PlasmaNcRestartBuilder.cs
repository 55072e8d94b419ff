using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Core.Numeric;

namespace Solsarel.Cnc.Plasma
{
    /// <summary>
    /// Builds the program that restarts a plasma program part way: the interpreter runs the main
    /// program up to the selected block to recover its modal state, the restart program sets that
    /// state again, rapids with the torch off to the restart point (the start of the block, or the
    /// picked point on its motion for an axis restart), lights the torch there when it was cutting,
    /// and goes on with the rest of the main program.
    /// </summary>
    public class PlasmaNcRestartBuilder : INcRestartBuilder
    {
        private const string AxisLetters = "XYZABCUVW";
        private const int TorchOnMCode = 103;
        private const int TorchOffMCode = 105;
        private static readonly string[] WorkOffsets = { "G54", "G55", "G56", "G57", "G58", "G59", "G59.1", "G59.2", "G59.3" };

        private readonly List<int> axisIndices_;

        public PlasmaNcRestartBuilder(IEnumerable<MachineAxisConfig> axes)
        {
            // Only the machine's own coordinates are written in the restart moves.
            axisIndices_ = (axes ?? Enumerable.Empty<MachineAxisConfig>())
                .Select(a => a?.Coordinate?.Value?.Trim().ToUpperInvariant())
                .Where(c => !string.IsNullOrEmpty(c) && c.Length == 1 && AxisLetters.Contains(c))
                .Select(c => AxisLetters.IndexOf(c, StringComparison.Ordinal))
                .Distinct()
                .OrderBy(i => i)
                .ToList();
        }

        public NcInterpCode BuildRestartProgram(NcSelection restartSelection, NcProgram mainProgram, INcInterp interp, NcProgramRunType runType, out string[] restartImage)
        {
            var mainFile = mainProgram?.InterpMainFile?.File;
            string[] contents = mainFile?.RawContents ?? Array.Empty<string>();
            restartImage = contents;
            if (restartSelection?.Block == null || interp == null || mainFile == null)
            {
                return NcInterpCode.Error;
            }

            int lineNumber = restartSelection.Block.LineNumber;
            var code = interp.ParseUntilLine(contents, mainProgram.PostMetaData, mainFile.FileName,
                Path.GetDirectoryName(mainFile.FileName), lineNumber, CancellationToken.None, null);
            if (code != NcInterpCode.Complete)
            {
                return code == NcInterpCode.Ok ? NcInterpCode.Error : code;
            }

            var state = interp.MachineState;
            var image = new List<string> { "(restart of " + Path.GetFileName(mainFile.FileName) + " at line " + lineNumber.ToString(CultureInfo.InvariantCulture) + ")" };
            image.Add(Invariant("M{0}", TorchOffMCode));
            image.Add(string.Join(" ",
                IsMetric(state) ? "G21" : "G20",
                WorkOffsets[Math.Max(1, Math.Min(WorkOffsets.Length, state.OriginIndex)) - 1],
                state.Plane == NcInterpPlane.ZX || state.Plane == NcInterpPlane.ZXRotary ? "G18"
                    : state.Plane == NcInterpPlane.YZ || state.Plane == NcInterpPlane.YZRotary ? "G19" : "G17",
                state.FeedMode.ToString(),
                "G90",
                state.AbsoluteArcDistance ? "G90.1" : "G91.1"));
            if (state.ToolNumber > 0)
            {
                image.Add(Invariant("M61 Q{0}", state.ToolNumber));
            }

            if (state.AttachmentNumber > 0)
            {
                image.Add(Invariant("M106 P{0}", state.AttachmentNumber));
            }

            // An axis restart starts at the picked point on the selected motion; a block restart
            // starts where the block starts, which is where the interpreter stands now.
            bool pointRestart = runType == NcProgramRunType.RestartAxis;
            Position target = pointRestart ? restartSelection.GetMachinePosition() : state.Position;
            if (target != null)
            {
                image.Add("G0 " + AxisWords(target));
            }

            if (state.FeedRate > 0)
            {
                image.Add(Invariant("F{0}", state.FeedRate));
            }

            bool cutting = state.TorchOn || (pointRestart && restartSelection.Feed != null && BlockLightsTorch(restartSelection.Block));
            if (cutting)
            {
                image.Add(Invariant("M{0}", TorchOnMCode));
            }

            // The remaining motion of a point restart runs to the end of the selected move, then
            // the program goes on after that block.
            int resumeIndex = lineNumber - 1;
            if (pointRestart && restartSelection.Feed?.EndPosition != null)
            {
                image.Add("G1 " + AxisWords(restartSelection.Feed.EndPosition));
                resumeIndex = lineNumber;
            }

            image.AddRange(contents.Skip(Math.Max(0, resumeIndex)));
            restartImage = image.ToArray();
            return NcInterpCode.Ok;
        }

        private static bool BlockLightsTorch(NcCodeBlock block)
        {
            var normalized = block.NormalizedContents ?? string.Empty;
            return normalized.Contains("M" + TorchOnMCode.ToString(CultureInfo.InvariantCulture));
        }

        private static bool IsMetric(NcMachineState state)
        {
            var abbreviation = state.LinearUnits?.Abbreviation;
            return string.Equals(abbreviation, "mm", StringComparison.OrdinalIgnoreCase);
        }

        private string AxisWords(Position position)
        {
            var indices = axisIndices_.Count > 0 ? axisIndices_ : new List<int> { 0, 1, 2 };
            return string.Join(" ", indices.Select(i => AxisLetters[i] + position[i].ToString("0.####", CultureInfo.InvariantCulture)));
        }

        private static string Invariant(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
