/*
 * Writes programs to a temporary folder, opens them with the RS274 interpreter, and checks the
 * blocks it produces. The checks cover motions and positions, arcs, unit changes, work offsets,
 * parameters, subroutines in another file, wizard programs, errors reported with their line, and
 * stepping from motion to motion. Open asserts an Ok code, reporting SavedError on failure, and
 * returns the first file-table entry as the main file. Interpreters are built either directly or
 * through the factory; in one test the factory runs a synchronizer that supplies stored
 * parameters.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Nc;
using Solsarel.Cnc.Nc.Rs274;
using Solsarel.Core.Command;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Xunit;

namespace Solsarel.Tests.Interp
{
    /// <summary>
    /// Programs written by the test, opened by the RS274 interpreter as the workspace opens them.
    /// </summary>
    public class Rs274InterpTests : IDisposable
    {
        private readonly string dir_ = Directory.CreateTempSubdirectory("p004-interp").FullName;

        public void Dispose() => Directory.Delete(dir_, true);

        /// <summary>
        /// Writes into the test folder, or into a named subfolder that is created when needed, and
        /// returns the full path.
        /// </summary>
        private string Write(string name, string text, string subdir = null)
        {
            string folder = subdir == null ? dir_ : Directory.CreateDirectory(Path.Combine(dir_, subdir)).FullName;
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The folders searched for called subroutine files; with no arguments the array is empty.
        /// </summary>
        private static Rs274Interp NewInterp(params string[] ncDirs) =>
            new Rs274Interp(ncDirs, new DefaultUnitDetailProvider(), DefaultUnitDetailProvider.Millimeter);

        /// <summary>
        /// The main file is the first one opened, so it heads the file table; called files follow
        /// it.
        /// </summary>
        private static NcFile Open(INcInterp interp, string path, NcPostMetaData meta = null)
        {
            NcInterpCode code = interp.OpenFile(path, meta, CancellationToken.None, null);
            Assert.True(code == NcInterpCode.Ok, interp.SavedError);
            return interp.FileTable.First().Value;
        }

        /// <summary>
        /// Coordinates are compared to six decimal places.
        /// </summary>
        private static void AssertAt(Position p, double x, double y, double z)
        {
            Assert.Equal(x, p.X, 6);
            Assert.Equal(y, p.Y, 6);
            Assert.Equal(z, p.Z, 6);
        }

        [Fact]
        public void RapidsFeedsAndArcs_InBothUnits()
        {
            var file = Open(NewInterp(), Write("units.ngc",
                "G21 G90 G17\nG0 X10 Y0\nG1 X20 F100\nG2 X30 Y0 I5 J0\nG20\nG0 X1 Y1 Z0.5\nG3 X0 Y2 R1\nM2\n"));

            var rapid = Assert.IsType<NcStraightTraverse>(Assert.Single(file.Blocks[1].MotionHistory));
            AssertAt(rapid.EndPosition, 10, 0, 0);
            var feed = Assert.IsType<NcStraightFeed>(Assert.Single(file.Blocks[2].MotionHistory));
            Assert.Equal(GCode.G01, feed.FeedCode);
            AssertAt(feed.StartPosition, 10, 0, 0);
            var cw = Assert.IsType<NcArcFeed>(Assert.Single(file.Blocks[3].MotionHistory));
            Assert.Equal((NcArcDirection.Clockwise, -1, NcInterpPlane.XY), (cw.Direction, cw.Turn, cw.Plane));
            // The G2 runs from (20, 0) to (30, 0) with I5 J0, so the center is at 20 + 5 = 25 with
            // radius 5; a clockwise arc has Turn -1.
            AssertAt(cw.CenterPosition, 25, 0, 0);
            Assert.Equal(5, cw.Radius, 6);
            // The G20 line changes units but does not move.
            Assert.False(file.Blocks[4].BlockHadMotion);

            // After G20 the same machine point reads in inches.
            var inchRapid = Assert.IsType<NcStraightTraverse>(Assert.Single(file.Blocks[5].MotionHistory));
            // The machine point X 30 mm reads as 30/25.4 ≈ 1.181 in, and
            // MachineToProgramLinearScale is that same 1/25.4.
            AssertAt(inchRapid.StartPosition, 30 / 25.4, 0, 0);
            AssertAt(inchRapid.EndPosition, 1, 1, 0.5);
            Assert.Equal(1 / 25.4, inchRapid.MachineToProgramLinearScale, 9);
            var ccw = Assert.IsType<NcArcFeed>(Assert.Single(file.Blocks[6].MotionHistory));
            Assert.Equal((NcArcDirection.CounterClockwise, 1), (ccw.Direction, ccw.Turn));
            // The G3 from (1, 1) to (0, 2) with R1 has its center at (0, 1), 1 from both ends;
            // counter-clockwise gives Turn +1.
            AssertAt(ccw.CenterPosition, 0, 1, 0.5);
            AssertAt(ccw.EndPosition, 0, 2, 0.5);
        }

        [Fact]
        public void WorkOffsetsAndParameters_FromTheParameterManager()
        {
            // Joined as Mint joins them: stored parameters reach each new interpreter through the
            // sync handler the factory runs.
            var parameters = new NcParameterManager();
            // In RS274NGC, 5221 and 5241 hold the X offsets of G54 and G55. Address -1 with a name
            // defines a named parameter.
            parameters.SetParameterRange(new[] { new NcParameter(5221, 10), new NcParameter(5241, 100), new NcParameter(-1, 2.5, "_hal[cut-height]") });
            var factory = new Rs274InterpFactory(new DefaultUnitDetailProvider(), DefaultUnitDetailProvider.Millimeter,
                new Rs274InterpSettings(), new NcParameterInterpSynchronizer(parameters));
            var file = Open(factory.Create(new NcInterpFactoryArgs()), Write("offsets.ngc",
                "G21 G90 G54\nG0 X0 Y0\n#1=[2*3]\nG55 G0 X#1 Z#<_hal[cut-height]>\nG10 L2 P1 X20\nG54 G0 X0\nG10 L20 P1 X5\n#3=#<_x>\nM2\n"));

            Assert.Equal(1, file.Blocks[1].OriginIndex);
            var g55 = Assert.Single(file.Blocks[3].MotionHistory);
            Assert.Equal(2, file.Blocks[3].OriginIndex);
            // X 0 in G54, with offset 10, is machine X 10; under G55, with offset 100, that point
            // reads 10 - 100 = -90.
            AssertAt(g55.StartPosition, 10 - 100, 0, 0);
            // #1 = 2 × 3 = 6, and Z comes from the named parameter, 2.5.
            AssertAt(g55.EndPosition, 6, 0, 2.5);
            // G10 L2 P1 X20 writes 20 into the G54 X offset.
            Assert.Equal(20, ((NcCommandBlock)file.Blocks[4]).ChangedParameters.Single(p => p.Address == 5221).Value, 6);
            // The G55 move ended at machine X 6 + 100 = 106; under G54 with offset 20 it reads 106
            // - 20 = 86.
            AssertAt(Assert.Single(file.Blocks[5].MotionHistory).StartPosition, 106 - 20, 0, 2.5);
            // G54 X0 left the machine at X 20; G10 L20 P1 X5 makes that point read 5, so the
            // offset becomes 20 - 5 = 15.
            Assert.Equal(15, ((NcCommandBlock)file.Blocks[6]).ChangedParameters.Single().Value, 6);
            // #<_x> is the current X in program coordinates, which is 5 after the L20 change.
            Assert.Equal(5, ((NcCommandBlock)file.Blocks[7]).ChangedParameters.Single().Value, 6);
        }

        [Fact]
        public void SubroutineInAnotherFile_RunsItsWhileAndIf()
        {
            // The subroutine makes #1 incremental X moves of 1, returns to G90, and then moves to
            // Y 5 when #1 > 2 or Y -5 otherwise; endsub returns #<i> × 10.
            string ncDir = Path.GetDirectoryName(Write("step.ngc",
                "o<step> sub\n  #<i>=0\n  o<loop> while [#<i> LT #1]\n    G91 G0 X1\n    #<i>=[#<i> + 1]\n  o<loop> endwhile\n  G90\n" +
                "  o<side> if [#1 GT 2]\n    G0 Y5\n  o<side> else\n    G0 Y-5\n  o<side> endif\no<step> endsub [#<i> * 10]\nM2\n", "nc"));
            var settings = new Rs274InterpSettings();
            // Adding this folder lets a call find step.ngc by its name.
            settings.AddNcPath(ncDir);
            var interp = new Rs274InterpFactory(new DefaultUnitDetailProvider(), DefaultUnitDetailProvider.Millimeter, settings, new NoSync())
                .Create(new NcInterpFactoryArgs());
            // "O<Step>" in mixed case still calls o<step>, and the returned value is read through
            // #<_value>.
            string main = Write("main.ngc", "G21 G90 G0 X0 Y0\nO<Step> call [3]\n#5=#<_value>\nM2\n", "programs");

            var file = Open(interp, main);

            // The file table lists the main file and then the called file, each by its full path.
            Assert.Equal(new[] { main, Path.Combine(ncDir, "step.ngc") }, interp.FileTable.Keys);
            var call = (NcCommandBlock)file.Blocks[1];
            Assert.Equal(NcInterpCallType.Subroutine, call.CallType);
            // With #1 = 3 the loop moves to X 1, 2 and 3; the Y 5 branch keeps X at 3, and all
            // four moves are recorded on the call block.
            Assert.Equal(new[] { 1d, 2, 3, 3 }, call.MotionHistory.Select(f => f.EndPosition.X));
            AssertAt(call.MotionHistory.Last().EndPosition, 3, 5, 0);
            // The return value, 3 × 10 = 30, is assigned to #5.
            Assert.Equal(30, ((NcCommandBlock)file.Blocks[2]).ChangedParameters.Single().Value);
        }

        [Fact]
        public void WizardProbeProgram_OpensAndGivesItsResult()
        {
            // The text SingleProbeWizardVm writes for a work probe searching Z.
            var file = Open(NewInterp(), Write("wiz0.ngc", string.Join("\n",
                "(Single Probe)", "(SOLSAREL_WIZARD_SINGLE_USE)", "(SOLSAREL_WIZARD_REQUIRES_WORK_PROBE_DOWN)",
                "(Probe Work Probe)", "(Work Offset G54)", "(Search Z-25 mm)", "G17 G80 G90 G40 G54 G94", "G64 P0.025", "",
                "G21 (Units: mm)", "G54", "M106 P2 L2", "M120", "G16 Z-25 R2", "#4705=#<_value>",
                "#4700=1", "#4701=4", "#4702=[#4799 + 1]", "#4703=0", "#4704=1", "#4799=#4702", "M121", "M2", "")));

            // Only one block moves, and its history holds more than one motion.
            var probe = file.Blocks.Single(b => b.BlockHadMotion).MotionHistory;
            Assert.Equal(GCode.G16, probe[0].FeedCode);
            Assert.Equal(2, probe[0].AttachmentNumber);
            // The search to Z -25 is followed by a second move that ends 2 higher, at -23.
            Assert.Equal(new[] { -25d, -23 }, probe.Select(f => f.EndPosition.Z));
            // Blocks[14] is "#4705=#<_value>", so the probe result reads -25.
            Assert.Equal(-25, ((NcCommandBlock)file.Blocks[14]).ChangedParameters.Single().Value);
            // Blocks[20] is "#4799=#4702"; #4799 was 0, so #4702 = 0 + 1 = 1.
            Assert.Equal(1, ((NcCommandBlock)file.Blocks[20]).ChangedParameters.Single().Value);
        }

        [Fact]
        public void WizardTubeCutProgram_TouchesOffTheHintedTubeAndCountsItsPierce()
        {
            // An empty poll_arc subroutine, so the call in the tube program resolves.
            Write("poll_arc.ngc", "o<poll_arc> sub\no<poll_arc> endsub\nM2\n", "nc");
            var interp = NewInterp(Path.Combine(dir_, "nc"));
            interp.SetNamedParameters(new[] { new NcParameter(-1, 3.8, "_hal[pierce-height]"), new NcParameter(-1, 1.5, "_hal[cut-height]") });
            // Part of what TubeCutWizardVm writes for a 50 mm tube.
            var file = Open(interp, Write("tube.ngc", string.Join("\n",
                "(tube.ngc)", "(Profile=Round)", "(Diameter=50.000)", "G17 G80 G90 G40 G54 G94", "M106 P0", "G53 G00 Z0.0", "X0.0 Y0.0",
                "Z[#<_hal[rapid-height]> + 25.000 ]", "M08", "G04 P1.0", "(Start Cut)", "G94 G90 F#<_hal[cut-feed]>",
                "G15 Q1 Z#<_hal[pierce-height]>", "#<pdz>= [ #<_z> - #<_hal[pierce-height]> - 25.000 ]", "M104 P#<_hal[cut-voltage]>",
                "M103 (Torch On)", "o<poll_arc> call", "G04 P#<_hal[pierce-delay]>",
                "G94 G01 Z[ [ #<_hal[cut-height]> + #<pdz> ] + 25.000] F#<_hal[cut-feed]>", "M130 (THC On)",
                "G93 G91 G01 B[360.0 + 28.648] F[#<_hal[cut-feed]> * 0.147427]", "M131 (THC Off)", "M105 P1 (Torch Off)",
                "M09", "G90 G53 G00 Z0.0", "M02")), new NcPostMetaData { ProbeHinter = new RoundProbeHinter(50) });

            // Blocks[12] is the G15 line: the first motion reaches 25, half the hinted 50 mm
            // diameter, and the second adds the 3.8 pierce height.
            Assert.Equal(new[] { 25, 28.8 }, file.Blocks[12].MotionHistory.Select(f => Math.Round(f.EndPosition.Z, 6)));
            // #<pdz> = 28.8 - 3.8 - 25 = 0, so the G01 reaches Z = 1.5 + 0 + 25 = 26.5.
            Assert.Equal(26.5, file.Blocks[18].MotionHistory.Single().EndPosition.Z, 6);
            // The incremental B move from 0 ends at 360 + 28.648 = 388.648.
            Assert.Equal(388.648, file.Blocks[20].MotionHistory.Single().EndPosition.B, 6);
            Assert.True(interp.MachineState.ProgramHasPlasma);
            // The single torch-on counts as one pierce.
            Assert.Equal(1, interp.MachineState.PlasmaPierceCount);
        }

        [Fact]
        public void ErrorIsReportedWithItsLine()
        {
            var interp = NewInterp();
            // The G2 from (0, 0) to (10, 0) with I3 has its center at (3, 0), which is radius 3 at
            // the start but 7 at the end, so interpretation stops there.
            var code = interp.OpenFile(Write("bad.ngc", "G21 G90\nG0 X0 Y0\nG2 X10 Y0 I3 J0\nG0 X50\nM2\n"), null, CancellationToken.None, null);

            Assert.Equal(NcInterpCode.Error, code);
            Assert.StartsWith("Line 3: Radius to end of arc differs", interp.SavedError);
            var blocks = interp.FileTable.Single().Value.Blocks;
            Assert.Equal(NcCodeBlockState.Error, blocks[2].BlockState);
            // The block after the error is not interpreted and carries no motion.
            Assert.False(blocks[3].BlockHadMotion);
        }

        [Fact]
        public void StepsFromMotionToMotion_AsThePreconverterDoes()
        {
            var interp = NewInterp();
            string[] lines = { "(converted)", "g0 x1 ( first )", "#1=2", "G1 X#1 F10", "M2" };
            // Normalization uppercases the command and drops its spaces, and the comment loses its
            // parentheses and padding.
            Assert.Equal(("G0X1", "first"), (interp.GetAllNormalizedContents(lines).ElementAt(1).Command, interp.GetAllNormalizedContents(lines).ElementAt(1).Comment));

            Assert.Equal(NcInterpCode.Complete, interp.ParseUntilLine(lines, null, string.Empty, string.Empty, 1, CancellationToken.None, null));
            NcCodeBlock block = null;
            Assert.Equal(NcInterpCode.Complete, interp.ContinueParsingUntilNextMotion(ref block));
            Assert.Equal(2, block.LineNumber);
            Assert.Equal(NcInterpCode.Complete, interp.ContinueParsingUntilNextMotion(ref block));
            Assert.Equal(4, block.LineNumber);
            Assert.Equal(NcInterpCode.EndOfProgram, interp.ContinueParsingUntilNextMotion(ref block));
            Assert.Null(block);
        }

        [Fact]
        public void RectangularProbeHint_FollowsTheTubeRotation()
        {
            var hinter = new RectangularProbeHinter { Width = 40, Height = 20 };
            var alongY = new Position(0, 1, 0, 0, 0, 0, 0, 0, 0);
            var up = new Position(0, 0, 1, 0, 0, 0, 0, 0, 0);

            // With the tube along Y and B at 0, the probed Z is 10, half the 20 height; turned 90°
            // in B, it is 20, half the 40 width.
            Assert.Equal(10, hinter.GetProbedPosition(new Position(5, 0, 15, 0, 0, 0, 0, 0, 0), alongY, up).Z, 6);
            Assert.Equal(20, hinter.GetProbedPosition(new Position(5, 0, 15, 0, 90, 0, 0, 0, 0), alongY, up).Z, 6);
        }

        /// <summary>
        /// A synchronizer that does nothing, so the factory builds an interpreter with no stored
        /// parameters.
        /// </summary>
        private sealed class NoSync : ICommandHandler<NcInterpSyncCommand>
        {
            public bool Enabled => true;
            public IObservable<bool> EnabledObs => Observable.Return(true);
            public void Execute(NcInterpSyncCommand command) { }
        }
    }
}
