/*
 * Runs an RS274 main file line by line for preview and keeps the machine position and parameter
 * values that the program changes. Start resets the run and loads the lines; RunWhile then calls
 * RunStep until a caller's condition says stop. RunStep hands the block at currentFile_/lineIndex_
 * to ExecuteBlock, which reads it with reader_, writes its assignments, and passes O-words or
 * codes on. reader_ reads parameter values back from this class through IRs274ParameterSource.
 * Positions are kept in machine units in machine_ and converted to program coordinates through the
 * work offset parameters and toolOffset_.
 */
namespace Solsarel.Cnc.Nc.Rs274
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Solsarel.Cnc.Interp;
    using Solsarel.Core.Numeric;
    using Solsarel.Core.Tasks;
    using Solsarel.Core.Units;

    /// <summary>
    /// RS274 (Machinekit dialect) interpreter for previewing programs: runs a program with the
    /// subroutine files it calls, and records on each block of the main file the motions it makes
    /// (traverses, feeds, arcs, probe moves and digital output markers) in the active work
    /// coordinates and program units. Parameters, expressions, O-word subroutines, conditions and
    /// loops are evaluated as the controller does; the machine's own probe cycles move to where
    /// the probe would touch as far as that can be known.
    /// </summary>
    public partial class Rs274Interp : INcInterp, IRs274ParameterSource
    {
        /// <summary>
        /// Guards against a loop that only the real machine would end (e.g. waiting for a HAL
        /// input).
        /// </summary>
        private const int MAX_EXECUTED_BLOCKS = 5000000;

        private const int TILT_KINEMATICS_OUTPUT = 31;
        /// <summary>
        /// Holds the active origin index. Start reads it from the outside parameters, limits it to
        /// 1..9 and writes the result back.
        /// </summary>
        private const int ORIGIN_PARAMETER = 5220;
        /// <summary>
        /// Work offsets are kept per origin in blocks of ORIGIN_PARAMETER_SPAN addresses, one per
        /// axis in XYZABCUVW order. For example, origin 3 starts at 5221 + 2 * 20 = 5261.
        /// </summary>
        private const int FIRST_ORIGIN_PARAMETER = 5221;
        private const int ORIGIN_PARAMETER_SPAN = 20;
        private const int PROBE_RESULT_PARAMETER = 5061;
        private const int PROBE_SUCCESS_PARAMETER = 5070;
        /// <summary>
        /// ReadNumbered answers this address and the eight above it with the current program
        /// position instead of a stored value.
        /// </summary>
        private const int POSITION_PARAMETER = 5420;
        /// <summary>
        /// Highest address that CheckAddress accepts, for both reads and writes.
        /// </summary>
        private const int MAX_PARAMETER = 5602;

        /// <summary>
        /// Every nine-element array in this class uses this axis order.
        /// </summary>
        private static readonly char[] AxisLetters = { 'X', 'Y', 'Z', 'A', 'B', 'C', 'U', 'V', 'W' };
        /// <summary>
        /// LinearAxis marks the entries scaled between program and machine units; A, B and C stay
        /// in degrees.
        /// </summary>
        private static readonly bool[] LinearAxis = { true, true, true, false, false, false, true, true, true };

        private readonly List<string> ncDirectories_;
        private readonly UnitDetail machineUnits_;
        private readonly UnitDetail inchUnits_;
        private readonly UnitDetail mmUnits_;
        private readonly Rs274LineReader reader_;

        /// <summary>
        /// Numbered parameters given from outside. Start copies them into parameters_ on each run,
        /// so a program's writes never change this table.
        /// </summary>
        private readonly Dictionary<int, double> externalNumbered_ = new Dictionary<int, double>();
        /// <summary>
        /// Named parameters given from outside, keyed with whitespace removed and compared
        /// case-insensitively. TryReadNamed consults them only after the program's own scope.
        /// </summary>
        private readonly Dictionary<string, double> externalNamed_ = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Offsets per tool index, in machine units when the given offset carried units.
        /// </summary>
        private readonly Dictionary<int, double[]> toolTable_ = new Dictionary<int, double[]>();

        /// <summary>
        /// Per-run state, which Start replaces with a fresh instance.
        /// </summary>
        private Rs274InterpState state_ = new Rs274InterpState();
        private NcMachineState machineState_ = new NcMachineState();
        private readonly Dictionary<int, double> parameters_ = new Dictionary<int, double>();
        /// <summary>
        /// Names starting with an underscore live here; all other names go to locals_.
        /// </summary>
        private readonly Dictionary<string, double> globals_ = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, double> locals_ = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Machine position in machine units (degrees for the rotary axes), in axis order XYZABCUVW.
        /// </summary>
        private readonly double[] machine_ = new double[9];
        /// <summary>
        /// Tool length offset in machine units, subtracted together with the work offset when
        /// converting to program coordinates.
        /// </summary>
        private double[] toolOffset_ = new double[9];
        private UnitDetail programUnits_;
        private NcPostMetaData postMetaData_;

        private NcFile mainFile_;
        /// <summary>
        /// currentFile_ and lineIndex_ point at the next block to run.
        /// </summary>
        private NcFile currentFile_;
        private int lineIndex_;
        /// <summary>
        /// RunStep presets nextFile_ and nextLineIndex_ to the following line before executing a
        /// block. Whatever the block's execution leaves here becomes the next position.
        /// </summary>
        private NcFile nextFile_;
        private int nextLineIndex_;
        /// <summary>
        /// ended_ and failed_ latch: once set, RunStep returns the same code without doing more
        /// work until Start runs again.
        /// </summary>
        private bool ended_;
        private bool failed_;
        /// <summary>
        /// The main-level block most recently started, which stays set while a call made from it
        /// runs.
        /// </summary>
        private NcCodeBlock topBlock_;
        /// <summary>
        /// ContinueParsingUntilNextMotion clears this and stops once it is set again at call level
        /// zero.
        /// </summary>
        private NcCodeBlock motionBlock_;
        private int executedBlocks_;
        /// <summary>
        /// executedMainLines_ over mainCommandLines_ gives the progress percentage.
        /// </summary>
        private int executedMainLines_;
        private int mainCommandLines_;
        private int reportedProgress_;
        private bool tubeAlongX_;
        private string savedError_ = string.Empty;

        public Rs274Interp(IEnumerable<string> ncDirectoryPaths, IUnitDetailProvider units, UnitDetail machineUnits)
        {
            // The unit provider is required because both the inch and millimeter units are looked
            // up from it.
            if (units == null)
            {
                throw new ArgumentNullException(nameof(units));
            }

            // A null path list becomes empty, and blank entries are dropped.
            this.ncDirectories_ = (ncDirectoryPaths ?? Enumerable.Empty<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            // IsMetric compares the program units against mmUnits_, so both units must exist.
            this.inchUnits_ = units.GetUnitByAbbreviation("in") ?? throw new ArgumentException("The unit provider has no inch unit.", nameof(units));
            this.mmUnits_ = units.GetUnitByAbbreviation("mm") ?? throw new ArgumentException("The unit provider has no millimeter unit.", nameof(units));
            // Without machine units, millimeters are used.
            this.machineUnits_ = machineUnits ?? this.mmUnits_;
            this.programUnits_ = this.machineUnits_;
            this.reader_ = new Rs274LineReader(this);
        }

        #region INcInterp

        public string SavedError => this.savedError_;

        public NcMachineState MachineState => this.machineState_;

        public Dictionary<string, NcFile> FileTable => this.state_.FileTable;

        public NcInterpCode OpenFile(string filePath, NcPostMetaData postMetaData, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            string fullPath;
            string[] lines;
            try
            {
                // Only the exception types listed below become an Error result; any other
                // exception propagates to the caller.
                fullPath = Path.GetFullPath(filePath);
                lines = File.ReadAllLines(fullPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                this.savedError_ = $"Unable to open file {filePath}: {ex.Message}";
                return NcInterpCode.Error;
            }

            this.Start(lines, postMetaData, fullPath, Path.GetDirectoryName(fullPath));
            // Progress is reported after each step. It is marked done only when the step ended the
            // program.
            NcInterpCode code = this.RunWhile(step =>
            {
                this.ReportProgress(progress, step == NcInterpCode.EndOfProgram);
                return step == NcInterpCode.Ok && !cancellationToken.IsCancellationRequested;
            });
            // The loop stops on Ok only when cancellation was requested, so Ok here means the run
            // was cancelled.
            if (code == NcInterpCode.Ok)
            {
                return NcInterpCode.Cancelled;
            }

            // A completed program maps to Ok; Error passes through with SavedError set.
            return code == NcInterpCode.EndOfProgram ? NcInterpCode.Ok : code;
        }

        public IEnumerable<NcNormalizedLine> GetAllNormalizedContents(string[] contents)
        {
            if (contents == null)
            {
                throw new ArgumentNullException(nameof(contents));
            }

            // Only normalizes the lines; nothing is executed and no state changes.
            return contents.Select(Rs274LineReader.Normalize).ToList();
        }

        public NcInterpCode ParseUntilLine(string[] contents, NcPostMetaData postMetaData, string fileName, string rootDirectoryPath, int lineNumber, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress)
        {
            if (contents == null)
            {
                throw new ArgumentNullException(nameof(contents));
            }

            this.Start(contents, postMetaData, fileName ?? string.Empty, rootDirectoryPath);
            bool Reached() => this.state_.CallLevel == 0 && this.currentFile_ == this.mainFile_ && this.lineIndex_ >= lineNumber - 1;
            // A lineNumber of 1 or less is reached before anything runs.
            if (Reached())
            {
                return NcInterpCode.Complete;
            }

            NcInterpCode code = this.RunWhile(step =>
            {
                this.ReportProgress(progress, false);
                return step == NcInterpCode.Ok && !Reached() && !cancellationToken.IsCancellationRequested;
            });
            // Error and EndOfProgram are returned as they are, so a program that ends before the
            // target line reports EndOfProgram.
            if (code != NcInterpCode.Ok)
            {
                return code;
            }

            // Ok with the target not reached can only mean cancellation.
            return Reached() ? NcInterpCode.Complete : NcInterpCode.Cancelled;
        }

        public NcInterpCode ContinueParsingUntilNextMotion(ref NcCodeBlock block)
        {
            // Before Start has loaded a main file, there is nothing to run.
            if (this.mainFile_ == null)
            {
                block = null;
                return NcInterpCode.None;
            }

            // Cleared so that only a motion recorded during this call is handed out.
            this.motionBlock_ = null;
            // All motions of a subroutine call belong to the calling line, so the call is
            // finished before its block is handed out.
            NcInterpCode code = this.RunWhile(step => step == NcInterpCode.Ok && !(this.motionBlock_ != null && this.state_.CallLevel == 0));
            // A failed step gives no block even if a motion was recorded. The stopping code, such
            // as EndOfProgram or Error, is returned instead.
            bool found = this.motionBlock_ != null && this.state_.CallLevel == 0 && code != NcInterpCode.Error;
            block = found ? this.motionBlock_ : null;
            return found ? NcInterpCode.Complete : code;
        }

        public void SetNumberedParameters(IEnumerable<NcParameter> parameters)
        {
            foreach (var p in parameters ?? Enumerable.Empty<NcParameter>())
            {
                // Only unnamed entries with a positive address are taken. A later entry for the
                // same address overwrites an earlier one.
                if (p != null && string.IsNullOrWhiteSpace(p.Name) && p.Address > 0)
                {
                    this.externalNumbered_[p.Address] = p.Value;
                }
            }
        }

        public void SetNamedParameters(IEnumerable<NcParameter> parameters)
        {
            foreach (var p in parameters ?? Enumerable.Empty<NcParameter>())
            {
                if (p != null && !string.IsNullOrWhiteSpace(p.Name))
                {
                    // Whitespace is stripped from the name so it matches the key the program uses;
                    // a later duplicate overwrites.
                    this.externalNamed_[new string(p.Name.Where(c => !char.IsWhiteSpace(c)).ToArray())] = p.Value;
                }
            }
        }

        public void SetToolOffsets(IEnumerable<InterpToolOffset> toolOffsets)
        {
            foreach (var t in toolOffsets ?? Enumerable.Empty<InterpToolOffset>())
            {
                // Entries without an offset position are skipped.
                if (t?.Offset?.Position == null)
                {
                    continue;
                }

                // An offset without units is taken as already in machine units; otherwise it is
                // converted to them.
                Position p = t.Offset.LinearUnits == null
                    ? t.Offset.Position
                    : t.Offset.GetInNewUnits(this.machineUnits_, null).Position;
                // A repeated tool index replaces the earlier offset.
                this.toolTable_[t.Index] = ToArray(p);
            }
        }

        #endregion

        #region Running

        /// <summary>
        /// Resets the run state and takes the given lines as the main file. Parameters, named
        /// parameters and tool offsets set from outside stay.
        /// </summary>
        private void Start(string[] lines, NcPostMetaData postMetaData, string fileName, string rootDirectoryPath)
        {
            // A new state also empties the file table and resets the call level.
            this.state_ = new Rs274InterpState
            {
                FileName = fileName,
                RootDirectoryPath = rootDirectoryPath,
            };
            this.machineState_ = new NcMachineState();
            this.postMetaData_ = postMetaData;
            this.savedError_ = string.Empty;
            this.ended_ = false;
            this.failed_ = false;
            this.topBlock_ = null;
            this.motionBlock_ = null;
            this.executedBlocks_ = 0;
            this.executedMainLines_ = 0;
            // -1 makes the first ReportProgress call always report.
            this.reportedProgress_ = -1;
            this.tubeAlongX_ = false;

            this.parameters_.Clear();
            foreach (var kvp in this.externalNumbered_)
            {
                this.parameters_[kvp.Key] = kvp.Value;
            }

            // The stored value is rounded to an index; anything outside 1..9 falls back to 1. For
            // example, 2.4 gives 2 and 0 gives 1.
            int origin = (int)Math.Round(this.ReadStoredParameter(ORIGIN_PARAMETER));
            this.machineState_.OriginIndex = origin >= 1 && origin <= 9 ? origin : 1;
            // Written back so the program reads the index actually in use.
            this.parameters_[ORIGIN_PARAMETER] = this.machineState_.OriginIndex;

            this.oLineCache_.Clear();
            this.globals_.Clear();
            // Both globals start at zero on every run.
            this.globals_["_VALUE"] = 0;
            this.globals_["_VALUE_RETURNED"] = 0;
            this.locals_ = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // The run starts at machine zero, so the first reported position is the negative of
            // the work offset.
            Array.Clear(this.machine_, 0, this.machine_.Length);
            this.toolOffset_ = new double[9];
            this.programUnits_ = this.machineUnits_;
            this.machineState_.LinearUnits = this.programUnits_;
            // Set before the file loads so MachineState has a position even if no step runs.
            this.machineState_.Position = this.GetProgramPosition();

            this.mainFile_ = this.LoadFile(fileName, lines);
            // Progress denominator counts non-empty lines and is at least 1, so the percentage
            // never divides by zero.
            this.mainCommandLines_ = Math.Max(1, this.mainFile_.Blocks.Count(x => !(x is NcEmptyBlock)));
            this.currentFile_ = this.mainFile_;
            this.lineIndex_ = 0;
        }

        private NcFile LoadFile(string fileName, string[] lines)
        {
            var file = new NcFile { FileName = fileName, RawContents = lines };
            for (int i = 0; i < lines.Length; i++)
            {
                NcNormalizedLine normalized = Rs274LineReader.Normalize(lines[i]);
                // A line with no command becomes an empty block, marked as a comment when it holds
                // only a comment.
                NcCodeBlock block = string.IsNullOrEmpty(normalized.Command) ? new NcEmptyBlock() : new NcCommandBlock();
                if (block is NcEmptyBlock && normalized.Comment != null)
                {
                    block.BlockType = NcBlockType.Comment;
                }

                // LineNumber is 1-based and Offset is the 0-based index into the file.
                block.LineNumber = i + 1;
                block.Offset = i;
                block.LineContents = lines[i];
                block.NormalizedContents = normalized.Command;
                block.NormalizedComment = normalized.Comment;
                file.Blocks.Add(block);
            }

            // The file is registered under its name, replacing any earlier file of the same name.
            this.state_.FileTable[fileName] = file;
            return file;
        }

        /// <summary>
        /// Runs one line. Ok while the program goes on, EndOfProgram once it has ended, Error when
        /// the line failed (SavedError says why).
        /// </summary>
        /// <summary>
        /// Runs lines while the step says to go on, then brings the reported position up to date.
        /// </summary>
        private NcInterpCode RunWhile(Func<NcInterpCode, bool> goOn)
        {
            // At least one step runs before goOn is asked.
            NcInterpCode code;
            do
            {
                code = this.RunStep();
            }
            while (goOn(code));

            // The reported position is updated only once, after the loop ends, not after each
            // step.
            this.machineState_.Position = this.GetProgramPosition();
            return code;
        }

        private NcInterpCode RunStep()
        {
            if (this.failed_)
            {
                return NcInterpCode.Error;
            }

            if (this.ended_)
            {
                return NcInterpCode.EndOfProgram;
            }

            NcCodeBlock block = null;
            try
            {
                // Running past a file's end ends the program at level zero but is an error inside
                // a subroutine call.
                if (this.lineIndex_ >= this.currentFile_.Blocks.Count)
                {
                    if (this.state_.CallLevel > 0)
                    {
                        throw new Rs274Exception($"File {Path.GetFileName(this.currentFile_.FileName)} ended inside subroutine <{this.state_.Contexts[this.state_.CallLevel - 1].SubroutineName?.ToLowerInvariant()}>");
                    }

                    this.ended_ = true;
                    return NcInterpCode.EndOfProgram;
                }

                // Every block counts here, in any file and including empty lines.
                if (++this.executedBlocks_ > MAX_EXECUTED_BLOCKS)
                {
                    throw new Rs274Exception("The program does not end (an endless loop?)");
                }

                block = this.currentFile_.Blocks[this.lineIndex_];
                this.state_.LineNumber = block.LineNumber;
                this.state_.ExecutingBlock = block as NcCommandBlock;
                // Only top-level blocks are recorded, so motions inside a call stay with the
                // calling line.
                if (this.state_.CallLevel == 0)
                {
                    this.topBlock_ = block;
                }

                // Preset to the following line; a jump or call changes these during ExecuteBlock.
                this.nextFile_ = this.currentFile_;
                this.nextLineIndex_ = this.lineIndex_ + 1;
                this.ExecuteBlock(block);
                block.BlockState = NcCodeBlockState.Executed;
                // A main-file line counts toward progress only when DoPhaseOnce returns true for
                // the Execute phase.
                if (this.currentFile_ == this.mainFile_ && !(block is NcEmptyBlock) && ((NcCommandBlock)block).DoPhaseOnce(NcInterpPhase.Execute))
                {
                    this.executedMainLines_++;
                }

                // The next position is applied only after the block succeeded; on an exception the
                // pointers stay at the failing line.
                this.currentFile_ = this.nextFile_;
                this.lineIndex_ = this.nextLineIndex_;
                this.state_.FileName = this.currentFile_.FileName;
                return this.ended_ ? NcInterpCode.EndOfProgram : NcInterpCode.Ok;
            }
            catch (Rs274Exception ex)
            {
                // Latches the failure so later steps return Error at once.
                this.failed_ = true;
                if (block != null)
                {
                    block.BlockState = NcCodeBlockState.Error;
                }

                // Without a block, the line is taken from the index. Lines in called files name
                // their file in the message.
                int line = block?.LineNumber ?? (this.lineIndex_ + 1);
                this.savedError_ = this.currentFile_ == this.mainFile_
                    ? $"Line {line}: {ex.Message}"
                    : $"Line {line} of {Path.GetFileName(this.currentFile_.FileName)}: {ex.Message}";
                return NcInterpCode.Error;
            }
        }

        private void ReportProgress(IProgress<BackgroundTaskProgress> progress, bool done)
        {
            if (progress == null)
            {
                return;
            }

            // Truncating percentage: for example, 37 of 50 lines gives 74. The same value is not
            // reported twice.
            int percent = done ? 100 : Math.Min(100, this.executedMainLines_ * 100 / this.mainCommandLines_);
            if (percent != this.reportedProgress_)
            {
                this.reportedProgress_ = percent;
                progress.Report(new BackgroundTaskProgress() { TotalProgress = percent });
            }
        }

        private void ExecuteBlock(NcCodeBlock block)
        {
            string command = block.NormalizedContents;
            if (string.IsNullOrEmpty(command))
            {
                return;
            }

            // A percent line is acted on only at the top level of the main file; elsewhere it is
            // skipped.
            if (command == "%")
            {
                // A program may be enclosed in percent lines; the second one ends it.
                if (this.currentFile_ == this.mainFile_ && this.state_.CallLevel == 0)
                {
                    if (this.state_.PercentFound)
                    {
                        this.ended_ = true;
                    }

                    this.state_.PercentFound = true;
                }

                return;
            }

            Rs274Line line = this.reader_.Read(command);
            var commandBlock = (NcCommandBlock)block;
            this.StoreOnBlock(commandBlock, line);
            // An O-word line is handled entirely by ExecuteOWord; its assignments and codes are
            // not processed here.
            if (line.OCode != NcInterpOCode.None)
            {
                this.ExecuteOWord(commandBlock, line);
                return;
            }

            // Assignments are written in their order on the line, before ExecuteCodes runs.
            foreach (var assignment in line.Assignments)
            {
                if (assignment.Name != null)
                {
                    this.WriteNamed(assignment.Name, assignment.Value, commandBlock);
                }
                else
                {
                    this.WriteNumbered(assignment.Address, assignment.Value, commandBlock);
                }
            }

            this.ExecuteCodes(commandBlock, line);
        }

        #endregion

        #region Parameters

        double IRs274ParameterSource.ReadNumbered(int address)
        {
            // An out-of-range address throws before any lookup.
            CheckAddress(address);
            // For example, 5422 gives index 2, the Z position in program coordinates.
            if (address >= POSITION_PARAMETER && address < POSITION_PARAMETER + 9)
            {
                return ToArray(this.GetProgramPosition())[address - POSITION_PARAMETER];
            }

            // This address reads the current tool number rather than a stored value.
            if (address == 5400)
            {
                return this.machineState_.ToolNumber;
            }

            // Any other address reads its stored value, or zero if never set.
            return this.ReadStoredParameter(address);
        }

        double IRs274ParameterSource.ReadNamed(string name)
        {
            if (this.TryReadNamed(name, out double value))
            {
                return value;
            }

            // The name is lowercased in the message.
            throw new Rs274Exception($"Named parameter #<{name.ToLowerInvariant()}> not defined");
        }

        bool IRs274ParameterSource.NamedExists(string name) => this.TryReadNamed(name, out _);

        private bool TryReadNamed(string name, out double value)
        {
            // System names are checked first, so writing a global of the same name never changes
            // what is read.
            if (this.TryReadSystemParameter(name, out value))
            {
                return true;
            }

            // The underscore prefix picks the scope. Outside named parameters are consulted only
            // when the scope has no value.
            var scope = name.StartsWith("_", StringComparison.Ordinal) ? this.globals_ : this.locals_;
            if (scope.TryGetValue(name, out value) || this.externalNamed_.TryGetValue(name, out value))
            {
                return true;
            }

            // HAL pins and INI values exist on the controller; one the application has not
            // provided reads as zero.
            value = 0;
            // Only HAL and INI names count as existing when unset; any other unknown name returns
            // false.
            return name.StartsWith("_HAL[", StringComparison.OrdinalIgnoreCase) || name.StartsWith("_INI[", StringComparison.OrdinalIgnoreCase);
        }

        private bool TryReadSystemParameter(string name, out double value)
        {
            value = 0;
            // A two-character name such as _Z maps to an axis index, here 2, and reads the program
            // position.
            int axis = name.Length == 2 && name[0] == '_' ? Array.IndexOf(AxisLetters, char.ToUpperInvariant(name[1])) : -1;
            if (axis >= 0)
            {
                value = ToArray(this.GetProgramPosition())[axis];
                return true;
            }

            switch (name.ToUpperInvariant())
            {
                case "_METRIC": value = this.IsMetric ? 1 : 0; return true;
                case "_IMPERIAL": value = this.IsMetric ? 0 : 1; return true;
                case "_ABSOLUTE": value = this.machineState_.AbsoluteDistance ? 1 : 0; return true;
                case "_INCREMENTAL": value = this.machineState_.AbsoluteDistance ? 0 : 1; return true;
                case "_CURRENT_TOOL": value = this.machineState_.ToolNumber; return true;
                case "_SELECTED_TOOL": value = this.machineState_.SelectedToolNumber; return true;
                case "_FEED": value = this.machineState_.FeedRate; return true;
                case "_RPM": value = this.machineState_.SpindleSpeed; return true;
                // Returns the code of the active origin from OriginCodes, indexed from zero.
                case "_COORD_SYSTEM": value = (int)OriginCodes[this.machineState_.OriginIndex - 1]; return true;
                case "_MOTION_MODE": value = (int)this.machineState_.MotionMode; return true;
                // A negative ToolLengthOffsetIndex means no tool length offset is active.
                case "_TOOL_OFFSET": value = this.machineState_.ToolLengthOffsetIndex >= 0 ? 1 : 0; return true;
                case "_CALL_LEVEL": value = this.state_.CallLevel; return true;
                case "_LINE": value = this.state_.LineNumber; return true;
                // Zero tells a program it is being previewed, not run by the controller.
                case "_TASK": value = 0; return true;
                default: return false;
            }
        }

        private double ReadStoredParameter(int address)
        {
            // An address never written reads as zero.
            return this.parameters_.TryGetValue(address, out double value) ? value : 0;
        }

        private void WriteNumbered(int address, double value, NcCommandBlock block)
        {
            CheckAddress(address);
            this.parameters_[address] = value;
            // The change is recorded on the block for the preview; a null block records nothing.
            block?.AddChangedParameter(new NcParameter(address, value));
        }

        private void WriteNamed(string name, double value, NcCommandBlock block)
        {
            var scope = name.StartsWith("_", StringComparison.Ordinal) ? this.globals_ : this.locals_;
            scope[name] = value;
            // Named changes are recorded with address -1 and a lowercased name.
            block?.AddChangedParameter(new NcParameter(-1, value, name.ToLowerInvariant()));
        }

        private static void CheckAddress(int address)
        {
            // Accepts addresses 1 through MAX_PARAMETER.
            if (address < 1 || address > MAX_PARAMETER)
            {
                throw new Rs274Exception($"Parameter number #{address} out of range");
            }
        }

        #endregion

        #region Positions

        private bool IsMetric => this.programUnits_.Equals(this.mmUnits_);

        /// <summary>
        /// Factor from program units to machine units for linear axes.
        /// </summary>
        private double ProgramToMachine => this.programUnits_.GetConversionTo(this.machineUnits_);

        private double[] GetWorkOffset(int originIndex)
        {
            var offset = new double[9];
            // Origin 1 reads 5221..5229, and origin 2 reads 5241..5249.
            int baseAddress = FIRST_ORIGIN_PARAMETER + (originIndex - 1) * ORIGIN_PARAMETER_SPAN;
            for (int i = 0; i < 9; i++)
            {
                offset[i] = this.ReadStoredParameter(baseAddress + i);
            }

            return offset;
        }

        /// <summary>
        /// Position in the active work coordinates (with the tool length offset) and program units.
        /// </summary>
        private Position GetProgramPosition()
        {
            return ToPosition(this.MachineToProgram(this.machine_));
        }

        private double[] MachineToProgram(double[] machine)
        {
            double[] work = this.GetWorkOffset(this.machineState_.OriginIndex);
            double k = this.ProgramToMachine;
            var result = new double[9];
            for (int i = 0; i < 9; i++)
            {
                // Offsets are subtracted in machine units before scaling. For example, with mm
                // machine units and inch program units, k is 25.4, so machine X 60 with work X 9.2
                // and no tool offset gives (60 - 9.2) / 25.4 = 2.0.
                double value = machine[i] - work[i] - this.toolOffset_[i];
                result[i] = LinearAxis[i] ? value / k : value;
            }

            return result;
        }

        private double[] ProgramToMachinePosition(double[] program)
        {
            double[] work = this.GetWorkOffset(this.machineState_.OriginIndex);
            double k = this.ProgramToMachine;
            var result = new double[9];
            for (int i = 0; i < 9; i++)
            {
                // Exact inverse of MachineToProgram: linear axes are scaled to machine units
                // first, then the offsets are added back.
                result[i] = (LinearAxis[i] ? program[i] * k : program[i]) + work[i] + this.toolOffset_[i];
            }

            return result;
        }

        private static double[] ToArray(Position p)
        {
            // Same order as AxisLetters, so array indexes match axis letters.
            return new[] { p.X, p.Y, p.Z, p.A, p.B, p.C, p.U, p.V, p.W };
        }

        private static Position ToPosition(double[] v)
        {
            return new Position(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8]);
        }

        #endregion
    }
}
