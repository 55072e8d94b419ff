/*
 * Builds the NC display view-models over a small stub workspace that holds a program interpreted
 * from a temporary file. The first test checks that the code listing, the graphic and the shared
 * selection service stay in step when the listing index, a graphic pick or the running block
 * changes. All three view-models are activated before the document is assigned, and the immediate
 * schedulers deliver each change before the next assertion. The second test checks that the NC
 * file creation handler names files from a prefix and a counter, writes the text, and passes each
 * file to an opener.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using ReactiveUI;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Nc.Rs274;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Xunit;

namespace Solsarel.Tests.Interp
{
    /// <summary>
    /// The NC display view-models over a workspace holding an interpreted program, and the handler
    /// that turns generated program text into an opened file.
    /// </summary>
    public class NcDisplayTests : IDisposable
    {
        /// <summary>
        /// A randomly named temporary subfolder, deleted recursively by Dispose.
        /// </summary>
        private readonly string dir_ = Directory.CreateTempSubdirectory("p004-display").FullName;

        public void Dispose() => Directory.Delete(dir_, true);

        [Fact]
        public void CodeListingAndGraphicFollowTheSelectedBlock()
        {
            string path = Path.Combine(dir_, "part.ngc");
            File.WriteAllText(path, "G21 G90\nG0 X0 Y0\nG1 X10\nG3 X0 Y10 R10\nM2\n");
            var interp = new Rs274Interp(null, new DefaultUnitDetailProvider(), DefaultUnitDetailProvider.Millimeter);
            var program = new NcProgram
            {
                InterpCode = interp.OpenFile(path, null, CancellationToken.None, null),
                InterpMainFile = new AliasedNcFile { File = interp.FileTable.First().Value },
            };
            var workspace = new Workspace();
            var selections = new NcUserInteractionService(new ImmediateSchedulers());
            var display = new NcDisplayVm(new ImmediateSchedulers(), new NoTranslationTranslator(CultureInfo.InvariantCulture), workspace, selections, false);
            display.NonFrameworkActivate();
            display.NcCodeDisplayVm.NonFrameworkActivate();
            display.NcGraphicDisplayVm.NonFrameworkActivate();

            workspace.ActiveDocument = program;
            Assert.Equal("part.ngc", display.Title);
            Assert.Equal(5, display.NcCodeDisplayVm.ProgramLines.Count);
            // The G0, G1 and G3 lines carry motion; the unit line and M2 carry none.
            Assert.Equal(new[] { 2, 3, 4 }, display.NcGraphicDisplayVm.MotionBlocks.Select(b => b.LineNumber));

            // A line chosen in the listing selects its block in the graphic.
            display.NcCodeDisplayVm.SelectedIndex = 3;
            // In these checks the listing's index equals the selected block's LineNumber.
            Assert.Equal(3, display.NcGraphicDisplayVm.UserBlockSelection.Block.LineNumber);
            // The G1 X10 feed starts at X 0.
            Assert.Equal(0, display.NcGraphicDisplayVm.UserBlockSelection.XyzNearFeed.X);

            // A point picked on the arc selects its line and is shared with the commands.
            var arcBlock = program.InterpMainFile.File.Blocks[3];
            // The fraction 0.5 places the pick halfway along the quarter arc from (10, 0) to (0,
            // 10) about the origin, at 45°, which is about (7.071, 7.071).
            var pick = new NcSelection(arcBlock, arcBlock.MotionHistory[0], arcBlock.MotionHistory[0].StartPosition, 0.5);
            display.NcGraphicDisplayVm.UserSelection = pick;
            Assert.Equal(4, display.NcCodeDisplayVm.SelectedIndex);
            Assert.Same(pick, selections.UserNcSelection);
            var half = pick.GetMachinePosition();
            Assert.Equal(10 * Math.Cos(Math.PI / 4), half.X, 9);
            Assert.Equal(10 * Math.Sin(Math.PI / 4), half.Y, 9);

            // The block the machine runs is followed in the listing.
            workspace.Running.OnNext(program.InterpMainFile.File.Blocks[1]);
            Assert.Equal(2, display.NcCodeDisplayVm.SelectedIndex);
        }

        [Fact]
        public void GeneratedProgramIsWrittenToANewFileAndOpened()
        {
            var opener = new Opener();
            var handler = new NcFileCreationHandler(new ImmediateSchedulers(), opener, dir_, ".ngc");
            string created = null;

            // Only the first command passes a callback, which receives the written path; file
            // names are the prefix plus a counter that starts at 0.
            handler.Execute(new CreateNcFileCommand("G0 X1\nM2\n", "wiz", null, p => created = p));
            handler.Execute(new CreateNcFileCommand("G0 X2\nM2\n", "wiz"));

            Assert.Equal(Path.Combine(dir_, "wiz0.ngc"), created);
            Assert.Equal(new[] { "wiz0.ngc", "wiz1.ngc" }, opener.Opened.Select(c => Path.GetFileName(c.FilePath)));
            // Every open command asks the opener to skip conversion.
            Assert.All(opener.Opened, c => Assert.True(c.SkipConversion));
            Assert.Equal("G0 X2\nM2\n", File.ReadAllText(opener.Opened[1].FilePath));
        }

        private sealed class ImmediateSchedulers : ISchedulerProvider
        {
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => ImmediateScheduler.Instance;
        }

        /// <summary>
        /// A minimal workspace. Running stands in for the machine's progress and doubles as
        /// ActiveBlockObs, and ActiveDocument raises change notifications for the display to react
        /// to. Title is the main file's name, or null when any link in that chain is missing.
        /// </summary>
        private sealed class Workspace : ReactiveObject, INcProgramWorkspace
        {
            private NcProgram activeDocument_;

            public Subject<NcCodeBlock> Running { get; } = new Subject<NcCodeBlock>();
            public NcProgram ActiveDocument { get => activeDocument_; set => this.RaiseAndSetIfChanged(ref activeDocument_, value); }
            public NcCodeBlock ActiveBlock => null;
            public IObservable<NcCodeBlock> ActiveBlockObs => Running;
            public bool Locked => false;
            public IObservable<bool> LockedObs => Observable.Return(false);
            public string Title => Path.GetFileName(ActiveDocument?.InterpMainFile?.File?.FileName);
        }

        /// <summary>
        /// Records open commands instead of opening anything.
        /// </summary>
        private sealed class Opener : ICommandHandler<NgcOpenFileCommand>
        {
            public List<NgcOpenFileCommand> Opened { get; } = new List<NgcOpenFileCommand>();
            public bool Enabled => true;
            public IObservable<bool> EnabledObs => Observable.Return(true);
            public void Execute(NgcOpenFileCommand command) => Opened.Add(command);
        }
    }
}
