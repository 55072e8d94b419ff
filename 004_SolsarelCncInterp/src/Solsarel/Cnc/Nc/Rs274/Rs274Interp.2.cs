/*
 * Turns each read line into changes of machine state and into motion feeds. StoreOnBlock copies
 * the line's words and modal codes onto its NcCommandBlock. ExecuteOWord steers control flow by
 * setting nextLineIndex_ (and nextFile_ for calls and returns). ExecuteCodes applies the modal
 * settings in a fixed order and then passes the line to G10 or to ExecuteMotion. Motions build a
 * target in machine coordinates from the axis words, copy it into machine_, and hand the resulting
 * feed to the top block through AddFeed. Subroutine calls keep #1-#30 and the local named
 * parameters in a context of state_.Contexts, and returns restore them from it.
 */
namespace Solsarel.Cnc.Nc.Rs274
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Solsarel.Cnc.Interp;
    using Solsarel.Core.Numeric;

    /// <summary>
    /// The rest of the interpreter: O words (subroutines, conditions, loops), the G and M codes in
    /// the controller's order of execution, and the motions they make.
    /// </summary>
    public partial class Rs274Interp
    {
        /// <summary>
        /// The position in this array plus one is the OriginIndex: G54 at index 0 gives 1, and
        /// G59.3 at index 8 gives 9. GetModalGroup also uses it to place these codes in group 12.
        /// </summary>
        private static readonly GCode[] OriginCodes = { GCode.G54, GCode.G55, GCode.G56, GCode.G57, GCode.G58, GCode.G59, GCode.G59_1, GCode.G59_2, GCode.G59_3 };
        private static readonly char[] CenterLetters = { 'I', 'J', 'K' };

        /// <summary>
        /// The key is file, start index, step, O name and the joined code list, and the value is
        /// the index found. A miss is stored as -1, so a failed search is not repeated either.
        /// </summary>
        private readonly Dictionary<(NcFile, int, int, string, string), int> oLineCache_ = new Dictionary<(NcFile, int, int, string, string), int>();

        #region Blocks

        /// <summary>
        /// Puts what was read on the block: word values, the G and M codes by modal group, and the
        /// O word. Two codes of one modal group on a line are refused.
        /// </summary>
        private void StoreOnBlock(NcCommandBlock block, Rs274Line line)
        {
            // The block's N number changes only when the line carries one.
            if (line.NNumber.HasValue)
            {
                block.NNumber = line.NNumber.Value;
            }

            // Letters that are not listed here, such as G, M, N and O, are skipped; they reach the
            // block by other routes. H, L and T are rounded with Math.Round's default to-even
            // rule, so T2.6 becomes 3 and T2.5 becomes 2.
            foreach (var word in line.Words)
            {
                double v = word.Value;
                switch (word.Key)
                {
                    case 'A': block.AValue = v; break;
                    case 'B': block.BValue = v; break;
                    case 'C': block.CValue = v; break;
                    case 'D': block.DValue = v; break;
                    case 'E': block.EValue = v; break;
                    case 'F': block.FValue = v; break;
                    case 'H': block.HValue = (int)Math.Round(v); break;
                    case 'I': block.IValue = v; break;
                    case 'J': block.JValue = v; break;
                    case 'K': block.KValue = v; break;
                    case 'L': block.LValue = (int)Math.Round(v); break;
                    case 'P': block.PValue = v; break;
                    case 'Q': block.QValue = v; break;
                    case 'R': block.RValue = v; break;
                    case 'S': block.SValue = v; break;
                    case 'T': block.TValue = (int)Math.Round(v); break;
                    case 'U': block.UValue = v; break;
                    case 'V': block.VValue = v; break;
                    case 'W': block.WValue = v; break;
                    case 'X': block.XValue = v; break;
                    case 'Y': block.YValue = v; break;
                    case 'Z': block.ZValue = v; break;
                }
            }

            block.OCode = line.OCode;
            block.OName = line.OName;

            // One set serves all G codes, so group 0 counts as well: G4 together with G53 is
            // refused just as G0 together with G1 is.
            var groups = new HashSet<int>();
            foreach (GCode g in line.GCodes)
            {
                int group = GetModalGroup(g);
                if (!groups.Add(group))
                {
                    throw new Rs274Exception("Two G codes used from the same modal group");
                }

                block.ModalGroupsG[group] = g;
                // G80 is stored in group 1 but is not recorded as a commanded motion.
                if (group == 1 && g != GCode.G80)
                {
                    block.CommandedMotion = g;
                }
            }

            // M groups are numbered apart from G groups, so the set is emptied before it is
            // reused; M group 4 and G group 4 are unrelated.
            groups.Clear();
            foreach (int m in line.MCodes)
            {
                int group = GetModalGroup(m);
                if (!groups.Add(group))
                {
                    throw new Rs274Exception("Two M codes used from the same modal group");
                }

                block.ModalGroupsM[group] = m;
            }

            // MCount counts every M code on the line. The origin stored here is the one in force
            // before this line's codes run; ExecuteCodes overwrites it afterwards with the result.
            block.MCount = line.MCodes.Count;
            block.OriginIndex = this.machineState_.OriginIndex;
        }

        /// <summary>
        /// Any G code not listed and not an origin code falls into group 1. That covers the motion
        /// codes, G80 and the probe codes.
        /// </summary>
        private static int GetModalGroup(GCode g)
        {
            switch (g)
            {
                case GCode.G04:
                case GCode.G10:
                case GCode.G53:
                    return 0;
                case GCode.G17:
                case GCode.G18:
                case GCode.G19:
                    return 2;
                case GCode.G90:
                case GCode.G91:
                    return 3;
                case GCode.G90_1:
                case GCode.G91_1:
                    return 4;
                case GCode.G93:
                case GCode.G94:
                case GCode.G95:
                    return 5;
                case GCode.G20:
                case GCode.G21:
                    return 6;
                case GCode.G40:
                case GCode.G41:
                case GCode.G42:
                    return 7;
                case GCode.G43:
                case GCode.G49:
                    return 8;
                case GCode.G61:
                case GCode.G61_1:
                case GCode.G64:
                    return 13;
                default:
                    return Array.IndexOf(OriginCodes, g) >= 0 ? 12 : 1;
            }
        }

        /// <summary>
        /// The ranges do not overlap, so the order of the checks does not matter. An M code outside
        /// all of them, such as M70, stops interpretation.
        /// </summary>
        private static int GetModalGroup(int m)
        {
            if (m == 0 || m == 1 || m == 2 || m == 30 || m == 60)
            {
                return 4;
            }

            if (m >= 62 && m <= 68)
            {
                return 5;
            }

            if (m == 6 || m == 61)
            {
                return 6;
            }

            if (m >= 3 && m <= 5)
            {
                return 7;
            }

            if (m >= 7 && m <= 9)
            {
                return 8;
            }

            if (m >= 48 && m <= 53)
            {
                return 9;
            }

            if (m >= 100 && m <= 199)
            {
                return 10;
            }

            throw new Rs274Exception($"Unknown M code used: M{m}");
        }

        private static bool IsProbeCycle(GCode g) => g == GCode.G15 || g == GCode.G16;

        /// <summary>
        /// Read with the tenths encoding that FormatCode applies to GCode values, this covers G15.1
        /// to G15.9 and G16.1 to G16.9 but not G15 or G16 themselves.
        /// </summary>
        private static bool IsProbeCycleWrapper(GCode g) => (g > GCode.G15 && g <= GCode.G15_9) || (g > GCode.G16 && g <= GCode.G16_9);

        #endregion

        #region O words

        /// <summary>
        /// Control flow moves by setting nextLineIndex_. Cases that set nothing leave the next line
        /// as the caller chose it. Loop entries in OffsetMap are keyed by file name and O name.
        /// Subroutine definitions use the "SUB|" prefix instead, so they are found from any file.
        /// </summary>
        private void ExecuteOWord(NcCommandBlock block, Rs274Line line)
        {
            string name = line.OName;
            int index = this.lineIndex_;
            NcFile file = this.currentFile_;
            switch (line.OCode)
            {
                case NcInterpOCode.Sub:
                    // A definition is remembered and its body skipped; it runs when called.
                    this.state_.OffsetMap["SUB|" + name] = new NcSubroutineOffset { Name = name, Type = NcInterpOCode.Sub, FileName = file.FileName, LineIndex = index };
                    this.nextLineIndex_ = this.FindOLine(file, index + 1, 1, name, NcInterpOCode.EndSub) + 1;
                    break;
                // Both end the current call; a value given on the line is passed as the return
                // value.
                case NcInterpOCode.EndSub:
                case NcInterpOCode.Return:
                    this.ReturnFromSubroutine(line.OValue);
                    break;
                case NcInterpOCode.Call:
                    this.CallSubroutine(block, name, line.OArguments);
                    break;
                // Do does nothing here; the while line at the bottom of the loop searches back for
                // it.
                case NcInterpOCode.Do:
                    break;
                case NcInterpOCode.While:
                    // A while line with a same-named do above it closes a do-while loop. Without a
                    // do it opens a while loop, and a false test skips past the matching endwhile.
                    if (this.FindOLine(file, index - 1, -1, name, false, NcInterpOCode.Do) is int doIndex && doIndex >= 0)
                    {
                        // The end of a do-while loop.
                        if (line.OValue.Value != 0)
                        {
                            this.nextLineIndex_ = doIndex + 1;
                        }
                    }
                    else if (line.OValue.Value == 0)
                    {
                        this.nextLineIndex_ = this.FindOLine(file, index + 1, 1, name, NcInterpOCode.EndWhile) + 1;
                    }

                    break;
                case NcInterpOCode.EndWhile:
                    // Execution jumps to the while line itself rather than past it, so the while
                    // test runs again on each pass.
                    this.nextLineIndex_ = this.FindOLine(file, index - 1, -1, name, NcInterpOCode.While);
                    break;
                case NcInterpOCode.Break:
                {
                    // The loop's end may be an endwhile, the while of a do-while, or an endrepeat.
                    // Removing the repeat entry lets a later repeat of the same name start with a
                    // fresh count.
                    int end = this.FindOLine(file, index + 1, 1, name, NcInterpOCode.EndWhile, NcInterpOCode.While, NcInterpOCode.EndRepeat);
                    this.state_.OffsetMap.Remove(file.FileName + "|" + name);
                    this.nextLineIndex_ = end + 1;
                    break;
                }

                case NcInterpOCode.Continue:
                {
                    int end = this.FindOLine(file, index + 1, 1, name, NcInterpOCode.EndWhile, NcInterpOCode.While, NcInterpOCode.EndRepeat);
                    // A while loop goes back to its test; a do-while or repeat loop to its end line.
                    this.nextLineIndex_ = this.GetOCode(file, end) == NcInterpOCode.EndWhile
                        ? this.FindOLine(file, index - 1, -1, name, NcInterpOCode.While)
                        : end;
                    // Landing on the end line makes it run, so the do-while test is made again or
                    // the repeat count is decremented, just as at the end of a normal pass.
                    break;
                }

                case NcInterpOCode.If:
                    // A true if just falls into its body. When that body reaches an elseif or
                    // else, the case below jumps past the endif.
                    if (line.OValue.Value == 0)
                    {
                        this.nextLineIndex_ = this.FindTrueBranch(file, index, name);
                    }

                    break;
                case NcInterpOCode.ElseIf:
                case NcInterpOCode.Else:
                    // Reached at the end of the branch that ran.
                    this.nextLineIndex_ = this.FindOLine(file, index + 1, 1, name, NcInterpOCode.EndIf) + 1;
                    break;
                case NcInterpOCode.EndIf:
                    break;
                case NcInterpOCode.Repeat:
                {
                    // The count is rounded, and a count of zero or less skips the body entirely.
                    int count = (int)Math.Round(line.OValue.Value);
                    if (count <= 0)
                    {
                        this.nextLineIndex_ = this.FindOLine(file, index + 1, 1, name, NcInterpOCode.EndRepeat) + 1;
                    }
                    else
                    {
                        // Example: repeat [3] stores a count of 3. Each endrepeat then decrements
                        // it, to 2, to 1 and to 0, so the body runs three times before the entry
                        // is removed.
                        this.state_.OffsetMap[file.FileName + "|" + name] = new NcSubroutineOffset { Name = name, Type = NcInterpOCode.Repeat, FileName = file.FileName, LineIndex = index, RepeatCount = count };
                    }

                    break;
                }

                case NcInterpOCode.EndRepeat:
                {
                    string key = file.FileName + "|" + name;
                    if (!this.state_.OffsetMap.TryGetValue(key, out NcSubroutineOffset repeat))
                    {
                        throw new Rs274Exception($"O<{name.ToLowerInvariant()}> endrepeat without repeat");
                    }

                    // Execution resumes at the line after the repeat, so the repeat line is not
                    // run again and its count is not reset.
                    if (--repeat.RepeatCount > 0)
                    {
                        this.nextLineIndex_ = repeat.LineIndex + 1;
                    }
                    else
                    {
                        this.state_.OffsetMap.Remove(key);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// For an if that is false: the line after the first elseif whose condition holds, after
        /// the else, or after the endif.
        /// </summary>
        private int FindTrueBranch(NcFile file, int ifIndex, string name)
        {
            // The search starts just past the if and then moves from branch line to branch line
            // until it reaches an else, an endif, or an elseif that holds.
            int index = ifIndex;
            while (true)
            {
                index = this.FindOLine(file, index + 1, 1, name, NcInterpOCode.ElseIf, NcInterpOCode.Else, NcInterpOCode.EndIf);
                if (this.GetOCode(file, index) != NcInterpOCode.ElseIf)
                {
                    return index + 1;
                }

                var elseIf = (NcCommandBlock)file.Blocks[index];
                // A skipped elseif line is never executed, so its condition is read and evaluated
                // here, and its values are stored on its block.
                Rs274Line line = this.reader_.Read(elseIf.NormalizedContents);
                this.StoreOnBlock(elseIf, line);
                if (line.OValue.Value != 0)
                {
                    return index + 1;
                }
            }
        }

        /// <summary>
        /// This overload requires a match, so a missing line stops interpretation with an error.
        /// </summary>
        private int FindOLine(NcFile file, int from, int step, string name, params NcInterpOCode[] codes)
        {
            return this.FindOLine(file, from, step, name, true, codes);
        }

        private int FindOLine(NcFile file, int from, int step, string name, bool required, params NcInterpOCode[] codes)
        {
            // Loops come back to the same lines, so each search is made once per run.
            var key = (file, from, step, name, string.Join(",", codes));
            if (!this.oLineCache_.TryGetValue(key, out int found))
            {
                found = -1;
                // The search steps by step (+1 forward, -1 backward) and stays within the file.
                // Names are compared with ==, so letter case must match as the reader gives it.
                for (int i = from; i >= 0 && i < file.Blocks.Count; i += step)
                {
                    if (Rs274LineReader.TryReadOHeader(file.Blocks[i].NormalizedContents, out string n, out NcInterpOCode code, out _)
                        && n == name && codes.Contains(code))
                    {
                        found = i;
                        break;
                    }
                }

                this.oLineCache_[key] = found;
            }

            if (found >= 0 || !required)
            {
                return found;
            }

            throw new Rs274Exception($"Matching O<{name.ToLowerInvariant()}> {string.Join(" or ", codes.Select(x => x.ToString().ToLowerInvariant()))} not found");
        }

        private NcInterpOCode GetOCode(NcFile file, int index)
        {
            // Lines without an O word give None, so callers can compare the result against a
            // specific code.
            return Rs274LineReader.TryReadOHeader(file.Blocks[index].NormalizedContents, out _, out NcInterpOCode code, out _) ? code : NcInterpOCode.None;
        }

        private void CallSubroutine(NcCommandBlock block, string name, List<double> arguments)
        {
            NcFile subFile;
            int subIndex;
            // A definition already met in this run is used first. Otherwise the file named after
            // the subroutine is loaded and searched from its top for the sub line.
            if (this.state_.OffsetMap.TryGetValue("SUB|" + name, out NcSubroutineOffset defined))
            {
                subFile = this.state_.FileTable[defined.FileName];
                subIndex = defined.LineIndex;
            }
            else
            {
                subFile = this.LoadSubroutineFile(name);
                subIndex = this.FindOLine(subFile, 0, 1, name, false, NcInterpOCode.Sub);
                if (subIndex < 0)
                {
                    throw new Rs274Exception($"File {Path.GetFileName(subFile.FileName)} does not define O<{name.ToLowerInvariant()}> sub");
                }
            }

            // The context at the current level is filled before the level goes up, so the top
            // entry is never used. With 10 contexts, levels 0 to 8 can make a call, which allows
            // nine nested calls.
            if (this.state_.CallLevel >= this.state_.Contexts.Length - 1)
            {
                throw new Rs274Exception("Too many nested subroutine calls");
            }

            NcSubroutineContext context = this.state_.Contexts[this.state_.CallLevel];
            context.SubroutineName = name;
            context.CallType = NcInterpCallType.Subroutine;
            context.ReturnFileName = this.currentFile_.FileName;
            // The call resumes at the line after the call line.
            context.ReturnLineIndex = this.lineIndex_ + 1;
            // The caller's dictionary is kept by reference, and a new one is made for the callee,
            // so the caller's local names stay untouched until the return.
            context.LocalNamedParameters = this.locals_;
            for (int i = 0; i < 30; i++)
            {
                context.SavedParameters[i] = this.ReadStoredParameter(i + 1);
                // Arguments fill #1 up, and the rest are zeroed. For example, call [5] [7] sets
                // #1=5 and #2=7 and clears #3 to #30. Arguments past the thirtieth are not placed
                // in numbered parameters but still reach SubroutineParameters and the block.
                this.parameters_[i + 1] = i < arguments.Count ? arguments[i] : 0;
            }

            this.state_.CallLevel++;
            this.locals_ = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            this.state_.SubroutineParameters.Clear();
            this.state_.SubroutineParameters.AddRange(arguments);
            block.CallType = NcInterpCallType.Subroutine;
            block.Params = new List<double>(arguments);
            this.nextFile_ = subFile;
            // Execution starts after the sub line, so the sub case of ExecuteOWord, which would
            // skip the body, is not taken.
            this.nextLineIndex_ = subIndex + 1;
        }

        /// <summary>
        /// Finds "name.ngc" (any letter case) in the NC directories, then beside the main program.
        /// </summary>
        private NcFile LoadSubroutineFile(string name)
        {
            string wanted = name + ".ngc";
            // The NC directories are searched in their order, with the main program's directory
            // last; the first directory holding the file wins. Directories that do not exist are
            // skipped.
            var directories = new List<string>(this.ncDirectories_);
            if (!string.IsNullOrWhiteSpace(this.state_.RootDirectoryPath))
            {
                directories.Add(this.state_.RootDirectoryPath);
            }

            foreach (string directory in directories)
            {
                if (!Directory.Exists(directory))
                {
                    continue;
                }

                string path = Directory.EnumerateFiles(directory)
                    .FirstOrDefault(x => string.Equals(Path.GetFileName(x), wanted, StringComparison.OrdinalIgnoreCase));
                if (path == null)
                {
                    continue;
                }

                string fullPath = Path.GetFullPath(path);
                // A file already loaded under the same full path is reused rather than read again.
                if (this.state_.FileTable.TryGetValue(fullPath, out NcFile loaded))
                {
                    return loaded;
                }

                try
                {
                    return this.LoadFile(fullPath, File.ReadAllLines(fullPath));
                }
                catch (IOException ex)
                {
                    throw new Rs274Exception($"Unable to read subroutine file {wanted.ToLowerInvariant()}: {ex.Message}");
                }
            }

            throw new Rs274Exception($"Unable to open file {wanted.ToLowerInvariant()} for O<{name.ToLowerInvariant()}> call");
        }

        private void ReturnFromSubroutine(double? value)
        {
            if (this.state_.CallLevel == 0)
            {
                throw new Rs274Exception("Return or endsub outside a subroutine");
            }

            // Example: return [2] sets _VALUE to 2 and _VALUE_RETURNED to 1. An endsub with no
            // value sets both to 0.
            this.globals_["_VALUE"] = value ?? 0;
            this.globals_["_VALUE_RETURNED"] = value.HasValue ? 1 : 0;
            this.state_.ReturnValue = value ?? 0;
            this.state_.ValueReturned = value.HasValue;
            // The level goes down before the context is read, which matches CallSubroutine storing
            // it at the level it had before going up.
            this.state_.CallLevel--;
            NcSubroutineContext context = this.state_.Contexts[this.state_.CallLevel];
            for (int i = 0; i < 30; i++)
            {
                this.parameters_[i + 1] = context.SavedParameters[i];
            }

            this.locals_ = context.LocalNamedParameters;
            this.nextFile_ = this.state_.FileTable[context.ReturnFileName];
            this.nextLineIndex_ = context.ReturnLineIndex;
        }

        #endregion

        #region Codes

        /// <summary>
        /// Runs the codes of a line in the controller's order of execution.
        /// </summary>
        private void ExecuteCodes(NcCommandBlock block, Rs274Line line)
        {
            // The order matters to lines that mix codes. Feed, units, tool and origin settings are
            // applied before the motion, so G20 X1 moves one inch and F changes apply to that
            // line's move. T is read before M6, so T3 M6 G43 selects tool 3, makes it current, and
            // applies its length offset.
            List<GCode> g = line.GCodes;
            NcMachineState ms = this.machineState_;

            // Group 5 holds G93, G94 and G95.
            foreach (GCode mode in g.Where(x => GetModalGroup(x) == 5))
            {
                ms.FeedMode = mode;
            }

            if (line.Has('F'))
            {
                ms.FeedRate = line.Get('F');
            }

            if (line.Has('S'))
            {
                ms.SpindleSpeed = line.Get('S');
            }

            if (line.Has('T'))
            {
                ms.SelectedToolNumber = (int)Math.Round(line.Get('T'));
            }

            // M62 to M65 switch the output given by P, and M62 and M64 switch it on. The GPIO feed
            // is recorded at the current program position, so the switch takes its place in the
            // motion stream.
            foreach (int m in line.MCodes.Where(x => x >= 62 && x <= 65))
            {
                int output = (int)Math.Round(this.Require(line, 'P', $"M{m}"));
                bool on = m == 62 || m == 64;
                if (output == TILT_KINEMATICS_OUTPUT)
                {
                    ms.TiltKinematicsEnabled = on;
                }

                this.AddFeed(new NcGpioFeed(this.GetProgramPosition(), on ? NcGpioFeedType.On : NcGpioFeedType.Off));
            }

            // M6 makes the tool chosen by an earlier or same-line T current. M61 sets the current
            // tool straight from its Q word, with no selection.
            if (line.MCodes.Contains(6))
            {
                ms.ToolNumber = ms.SelectedToolNumber;
            }

            if (line.MCodes.Contains(61))
            {
                ms.ToolNumber = (int)Math.Round(this.Require(line, 'Q', "M61"));
            }

            foreach (int m in line.MCodes.Where(x => x >= 100 && x <= 199))
            {
                switch (m)
                {
                    case 103:
                        // Each torch-on is a pierce.
                        ms.PlasmaPierceCount++;
                        ms.ProgramHasPlasma = true;
                        ms.TorchOn = true;
                        break;
                    case 105:
                        ms.TorchOn = false;
                        break;
                    case 106:
                        // The attachment number is stamped on every later feed by AddFeed.
                        ms.AttachmentNumber = (int)Math.Round(this.Require(line, 'P', "M106"));
                        break;
                }
            }

            if (g.Contains(GCode.G04))
            {
                // For G4 the P word is only checked to be present; no dwell is recorded.
                this.Require(line, 'P', "G4");
            }

            if (g.Contains(GCode.G17))
            {
                ms.Plane = NcInterpPlane.XY;
            }
            else if (g.Contains(GCode.G18))
            {
                ms.Plane = NcInterpPlane.ZX;
            }
            else if (g.Contains(GCode.G19))
            {
                ms.Plane = NcInterpPlane.YZ;
            }

            if (g.Contains(GCode.G20) || g.Contains(GCode.G21))
            {
                // programUnits_ feeds ProgramToMachine and the feed scale in AddFeed, so it must
                // change before this line's motion.
                this.programUnits_ = g.Contains(GCode.G20) ? this.inchUnits_ : this.mmUnits_;
                ms.LinearUnits = this.programUnits_;
            }

            if (g.Contains(GCode.G43))
            {
                // Without H, the offset of the current tool is used, which may have changed
                // through M6 or M61 earlier on this line.
                int tool = line.Has('H') ? (int)Math.Round(line.Get('H')) : ms.ToolNumber;
                // The entry is copied, so later G10 L1 edits to that tool do not change the active
                // offset until G43 runs again. A tool missing from the table gives zero offsets on
                // all nine axes.
                this.toolOffset_ = this.toolTable_.TryGetValue(tool, out double[] offset) ? (double[])offset.Clone() : new double[9];
                ms.ToolLengthOffsetIndex = tool;
            }
            else if (g.Contains(GCode.G49))
            {
                this.toolOffset_ = new double[9];
                ms.ToolLengthOffsetIndex = -1;
            }

            int origin = Array.FindIndex(OriginCodes, x => g.Contains(x));
            if (origin >= 0)
            {
                ms.OriginIndex = origin + 1;
                // The active system number is also written to a numbered parameter, so the program
                // can read it.
                this.WriteNumbered(ORIGIN_PARAMETER, ms.OriginIndex, block);
            }

            if (g.Contains(GCode.G90) || g.Contains(GCode.G91))
            {
                ms.AbsoluteDistance = g.Contains(GCode.G90);
            }

            if (g.Contains(GCode.G90_1) || g.Contains(GCode.G91_1))
            {
                ms.AbsoluteArcDistance = g.Contains(GCode.G90_1);
            }

            // Axis words are checked before the G10 branch, because G10 consumes them as offset
            // values rather than as a motion target.
            bool axisWords = AxisLetters.Any(line.Has);
            if (g.Contains(GCode.G10))
            {
                this.ExecuteG10(block, line);
            }
            else
            {
                this.ExecuteMotion(block, line, axisWords);
            }

            block.OriginIndex = ms.OriginIndex;
            if (line.MCodes.Contains(2) || line.MCodes.Contains(30))
            {
                // Only M2 and M30 end the program here.
                this.ended_ = true;
            }
        }

        private double Require(Rs274Line line, char letter, string code)
        {
            if (!line.Has(letter))
            {
                throw new Rs274Exception($"{code} needs a {letter} word");
            }

            return line.Get(letter);
        }

        private void ExecuteG10(NcCommandBlock block, Rs274Line line)
        {
            int l = (int)Math.Round(this.Require(line, 'L', "G10"));
            int p = (int)Math.Round(this.Require(line, 'P', "G10"));
            // Linear values are multiplied by this factor to go from program units to machine
            // units; rotary values are stored as given.
            double k = this.ProgramToMachine;
            if (l == 1)
            {
                // An existing entry is the very array held in the table, so it is changed in
                // place. Axes without a word keep their old values, and a new tool starts from
                // zeros.
                double[] entry = this.toolTable_.TryGetValue(p, out double[] known) ? known : new double[9];
                for (int i = 0; i < 9; i++)
                {
                    if (line.Has(AxisLetters[i]))
                    {
                        entry[i] = LinearAxis[i] ? line.Get(AxisLetters[i]) * k : line.Get(AxisLetters[i]);
                    }
                }

                this.toolTable_[p] = entry;
                return;
            }

            if (l != 2 && l != 20)
            {
                throw new Rs274Exception($"G10 L{l} is not supported");
            }

            // P0 means the active system, and P1 to P9 mean G54 to G59.3.
            int origin = p == 0 ? this.machineState_.OriginIndex : p;
            if (origin < 1 || origin > 9)
            {
                throw new Rs274Exception($"G10 L{l} P{p}: no such coordinate system");
            }

            // Each system owns ORIGIN_PARAMETER_SPAN addresses, with axis i at base plus i.
            int baseAddress = FIRST_ORIGIN_PARAMETER + (origin - 1) * ORIGIN_PARAMETER_SPAN;
            for (int i = 0; i < 9; i++)
            {
                if (!line.Has(AxisLetters[i]))
                {
                    continue;
                }

                double value = LinearAxis[i] ? line.Get(AxisLetters[i]) * k : line.Get(AxisLetters[i]);
                // L2 sets the offset itself, L20 the offset that puts the current point at value.
                double offset = l == 2 ? value : this.machine_[i] - this.toolOffset_[i] - value;
                this.WriteNumbered(baseAddress + i, offset, block);
            }
        }

        #endregion

        #region Motion

        private void ExecuteMotion(NcCommandBlock block, Rs274Line line, bool axisWords)
        {
            // The first group-1 code on the line becomes the modal motion. A line with no such
            // code keeps the previous mode, so a bare X10 repeats the last motion.
            GCode? onLine = line.GCodes.Where(x => GetModalGroup(x) == 1).Select(x => (GCode?)x).FirstOrDefault();
            if (onLine.HasValue)
            {
                this.machineState_.MotionMode = onLine.Value;
            }

            GCode mode = this.machineState_.MotionMode;
            bool g53 = line.GCodes.Contains(GCode.G53);
            if (IsProbeCycleWrapper(mode))
            {
                // The machine's probe cycle wrappers measure the stock; where they end cannot be
                // known here, so they make no motion and report success.
                if (onLine.HasValue || axisWords)
                {
                    this.globals_["_VALUE"] = 0;
                    this.parameters_[PROBE_SUCCESS_PARAMETER] = 1;
                }

                return;
            }

            // A line without axis words makes no motion. The exception is a probe cycle named on
            // the line, which cannot run without a target.
            if (!axisWords)
            {
                if (onLine.HasValue && IsProbeCycle(onLine.Value))
                {
                    throw new Rs274Exception($"{FormatCode(onLine.Value)} needs one of X, Y or Z");
                }

                return;
            }

            if (g53 && !this.machineState_.AbsoluteDistance)
            {
                throw new Rs274Exception("Cannot use G53 incremental");
            }

            switch (mode)
            {
                case GCode.G00:
                case GCode.G01:
                    this.StraightMove(line, mode, g53);
                    break;
                case GCode.G02:
                case GCode.G03:
                    if (g53)
                    {
                        throw new Rs274Exception("Cannot use G53 with an arc");
                    }

                    this.ArcMove(line, mode == GCode.G02);
                    break;
                case GCode.G38_2:
                case GCode.G38_3:
                case GCode.G38_4:
                case GCode.G38_5:
                    // The probe is taken to reach the commanded target, and that end point is
                    // stored as the probe result.
                    this.StraightMove(line, mode, g53);
                    this.StoreProbeResult(ToArray(this.GetProgramPosition()));
                    break;
                case GCode.G15:
                case GCode.G16:
                    this.ProbeCycle(line, mode);
                    break;
                default:
                    // Reached for instance under G80, or any other group-1 mode that is not
                    // handled above, when axis words are given.
                    throw new Rs274Exception("Cannot use axis values without a G code that uses them");
            }
        }

        private static string FormatCode(GCode code)
        {
            int value = (int)code;
            // The code's numeric value carries tenths in its last digit: 382 formats as G38.2 and
            // 150 as G15.
            return value % 10 == 0 ? $"G{value / 10}" : $"G{value / 10}.{value % 10}";
        }

        /// <summary>
        /// The machine position the axis words of a line command.
        /// </summary>
        private double[] GetTarget(Rs274Line line, bool g53)
        {
            // The target starts as a copy of the current machine position, so axes without a word
            // stay put.
            double k = this.ProgramToMachine;
            double[] work = this.GetWorkOffset(this.machineState_.OriginIndex);
            var target = (double[])this.machine_.Clone();
            for (int i = 0; i < 9; i++)
            {
                if (!line.Has(AxisLetters[i]))
                {
                    continue;
                }

                double value = LinearAxis[i] ? line.Get(AxisLetters[i]) * k : line.Get(AxisLetters[i]);
                if (g53)
                {
                    target[i] = value;
                }
                else if (this.machineState_.AbsoluteDistance)
                {
                    // Example: with G90, a work offset X of 50 and a tool offset X of 0, X10 goes
                    // to machine X 60. Incremental moves add to the current machine position and
                    // do not use the offsets.
                    target[i] = value + work[i] + this.toolOffset_[i];
                }
                else
                {
                    target[i] = this.machine_[i] + value;
                }

                if (i == 3 || i == 4)
                {
                    // The tube lies along the axis the last rotary word turned about.
                    this.tubeAlongX_ = i == 3;
                }
            }

            return target;
        }

        private void StraightMove(Rs274Line line, GCode code, bool g53)
        {
            this.MoveTo(this.GetTarget(line, g53), code);
        }

        private void MoveTo(double[] machineTarget, GCode code)
        {
            // The start is taken before machine_ is overwritten and the end after it. G00 gives a
            // traverse; any other code, including probe codes, gives a straight feed.
            Position start = this.GetProgramPosition();
            Array.Copy(machineTarget, this.machine_, 9);
            Position end = this.GetProgramPosition();
            this.AddFeed(code == GCode.G00 ? new NcStraightTraverse(start, end, code) : (NcFeed)new NcStraightFeed(start, end, code));
        }

        /// <summary>
        /// Moves one axis, given in program coordinates, with the others where they are.
        /// </summary>
        private void MoveAxisTo(int axis, double programValue, GCode code)
        {
            // Going through program coordinates makes programValue honour the work and tool
            // offsets, just as an absolute axis word would.
            double[] program = this.MachineToProgram(this.machine_);
            program[axis] = programValue;
            this.MoveTo(this.ProgramToMachinePosition(program), code);
        }

        private void ArcMove(Rs274Line line, bool clockwise)
        {
            NcInterpPlane plane = this.machineState_.Plane;
            // XY uses axes 0 and 1 with 2 as the normal, ZX uses 2 and 0 with 1, and YZ uses 1 and
            // 2 with 0.
            int first = plane == NcInterpPlane.YZ ? 1 : plane == NcInterpPlane.ZX ? 2 : 0;
            int second = (first + 1) % 3;
            int normal = (first + 2) % 3;
            double[] s = this.MachineToProgram(this.machine_);
            double[] target = this.GetTarget(line, false);
            double[] e = this.MachineToProgram(target);
            // The center is worked out in program coordinates, with a tolerance of 0.005 in
            // millimetres or 0.0005 in inches.
            double tolerance = this.IsMetric ? 0.005 : 0.0005;
            double c1, c2;
            if (line.Has('R'))
            {
                double r = line.Get('R');
                double dx = e[first] - s[first];
                double dy = e[second] - s[second];
                double d = Math.Sqrt(dx * dx + dy * dy);
                if (d < 1e-12)
                {
                    throw new Rs274Exception("An arc given by its radius cannot end where it starts");
                }

                // The radius must reach half the chord, within the tolerance. For a chord of 10,
                // R4.999 passes in millimetres but R4.99 fails.
                if (d / 2 - Math.Abs(r) > tolerance)
                {
                    throw new Rs274Exception("Arc radius too small to reach the end point");
                }

                // Example: start (0,0), end (10,0), R13 with G3 gives d=10, h=12 and side=1, so
                // the center is (5,12). The counterclockwise sweep from (0,0) to (10,0) is then
                // about 45 degrees, the shorter arc.
                double h = Math.Sqrt(Math.Max(0, r * r - d * d / 4));
                // A positive radius gives the shorter arc, a negative one the longer.
                double side = (clockwise ? -1 : 1) * (r < 0 ? -1 : 1);
                c1 = s[first] + dx / 2 - side * h * dy / d;
                c2 = s[second] + dy / 2 + side * h * dx / d;
            }
            else
            {
                char l1 = CenterLetters[first];
                char l2 = CenterLetters[second];
                if (!line.Has(l1) && !line.Has(l2))
                {
                    throw new Rs274Exception($"Arc needs {l1} or {l2} words, or an R word");
                }

                double o1 = line.Has(l1) ? line.Get(l1) : 0;
                double o2 = line.Has(l2) ? line.Get(l2) : 0;
                // I, J and K are offsets from the start point unless G90.1 made them absolute. A
                // missing one counts as 0.
                c1 = this.machineState_.AbsoluteArcDistance ? o1 : s[first] + o1;
                c2 = this.machineState_.AbsoluteArcDistance ? o2 : s[second] + o2;
                double r1 = Math.Sqrt(Math.Pow(s[first] - c1, 2) + Math.Pow(s[second] - c2, 2));
                double r2 = Math.Sqrt(Math.Pow(e[first] - c1, 2) + Math.Pow(e[second] - c2, 2));
                double difference = Math.Abs(r1 - r2);
                // Both limits must be exceeded to fail. For a start radius of 100 mm, 0.1% is 0.1,
                // so a difference of 0.05 is accepted.
                if (difference > tolerance && difference > 0.001 * r1)
                {
                    throw new Rs274Exception(FormattableString.Invariant($"Radius to end of arc differs from radius to start: start={r1:F4} end={r2:F4}"));
                }
            }

            int turns = 1;
            if (line.Has('P'))
            {
                double p = line.Get('P');
                turns = (int)Math.Round(p);
                // P counts full turns and must be a whole number of at least 1, within 0.0001.
                if (turns < 1 || Math.Abs(p - turns) > 0.0001)
                {
                    throw new Rs274Exception("P word of an arc must be a positive whole number of turns");
                }
            }

            double radius = Math.Sqrt(Math.Pow(s[first] - c1, 2) + Math.Pow(s[second] - c2, 2));
            var center = (double[])s.Clone();
            center[first] = c1;
            center[second] = c2;

            double a0 = Math.Atan2(s[second] - c2, s[first] - c1);
            double a1 = Math.Atan2(e[second] - c2, e[first] - c1);
            double sweep = clockwise ? a0 - a1 : a1 - a0;
            // The sweep is brought into (0, 2π], so an arc that ends where it starts is a full
            // circle. Example: clockwise from 90 to 0 degrees gives 90 degrees.
            while (sweep <= 1e-12)
            {
                sweep += 2 * Math.PI;
            }

            sweep += (turns - 1) * 2 * Math.PI;
            var pitch = new double[9];
            // The helix pitch is the normal-axis travel per full turn. A rise of 2 over a sweep of
            // π gives a pitch of 4.
            pitch[normal] = (e[normal] - s[normal]) * 2 * Math.PI / sweep;

            // machine_ takes the machine target, while the feed is described in program
            // coordinates. The turn count is negative for clockwise arcs.
            Array.Copy(target, this.machine_, 9);
            var feed = new NcArcFeed(
                ToPosition(s),
                ToPosition(e),
                ToPosition(center),
                ToPosition(pitch),
                radius,
                clockwise ? -turns : turns,
                clockwise ? NcArcDirection.Clockwise : NcArcDirection.CounterClockwise,
                plane,
                clockwise ? GCode.G02 : GCode.G03);
            this.AddFeed(feed);
        }

        /// <summary>
        /// The machine's G15 (torch) and G16 (work probe) cycles. With Q1 and Z, a touch-off: down
        /// to the stock, then up to Z above it. Otherwise a search by the one X, Y or Z distance,
        /// stopping at the stock, then back off by R. Where the stock is comes from the program's
        /// probe hint, else the work zero in Z, else the end of the search.
        /// </summary>
        private void ProbeCycle(Rs274Line line, GCode code)
        {
            double[] program = this.MachineToProgram(this.machine_);
            if (line.Has('Q') && Math.Round(line.Get('Q')) == 1 && line.Has('Z'))
            {
                // Without a hint, the surface is taken as work Z 0.
                double surface = this.TryGetProbeHintZ(program, out double hint) ? hint : 0;
                this.MoveAxisTo(2, surface, code);
                // The probe goes down to the surface with the probe code, then rapids up to the Z
                // word's height above it.
                this.MoveAxisTo(2, surface + line.Get('Z'), GCode.G00);
                this.globals_["_VALUE"] = surface;
                // The stored Z is the contact height, not the height the retract ended at.
                this.StoreProbeResult(this.MachineToProgram(this.machine_), 2, surface);
                return;
            }

            int[] searched = { 0, 1, 2 };
            int[] present = searched.Where(i => line.Has(AxisLetters[i])).ToArray();
            if (present.Length != 1)
            {
                throw new Rs274Exception($"{FormatCode(code)} needs exactly one of X, Y or Z");
            }

            int axis = present[0];
            double distance = line.Get(AxisLetters[axis]);
            // Example: at Z 10, Z-20 searches down to -10. A hint at Z 2 lies between 10 and -10,
            // so contact is 2, and R5 then backs off against the search direction to Z 7.
            double contact = program[axis] + distance;
            if (axis == 2 && distance < 0 && this.TryGetProbeHintZ(program, out double z) && z <= program[2] && z >= contact)
            {
                contact = z;
            }

            this.MoveAxisTo(axis, contact, code);
            if (line.Has('R'))
            {
                this.MoveAxisTo(axis, contact - Math.Sign(distance) * Math.Abs(line.Get('R')), GCode.G00);
            }

            this.globals_["_VALUE"] = contact;
            this.StoreProbeResult(this.MachineToProgram(this.machine_), axis, contact);
        }

        private bool TryGetProbeHintZ(double[] program, out double z)
        {
            z = 0;
            IProbeHintProvider hinter = this.postMetaData_?.ProbeHinter;
            if (hinter == null)
            {
                return false;
            }

            // The hint is asked for with the tube along X or Y, as the last rotary word set it,
            // and with Z as the tool axis.
            var tubeAxis = this.tubeAlongX_ ? new Position(1, 0, 0, 0, 0, 0, 0, 0, 0) : new Position(0, 1, 0, 0, 0, 0, 0, 0, 0);
            var toolAxis = new Position(0, 0, 1, 0, 0, 0, 0, 0, 0);
            Position hinted = hinter.GetProbedPosition(ToPosition(program), tubeAxis, toolAxis);
            if (hinted == null)
            {
                return false;
            }

            z = hinted.Z;
            return true;
        }

        /// <summary>
        /// Probe results go to #5061-#5069 in work coordinates, with #5070 set for success.
        /// </summary>
        private void StoreProbeResult(double[] program, int axis = -1, double contact = 0)
        {
            for (int i = 0; i < 9; i++)
            {
                // When axis is -1, every value comes from the program position. Otherwise the
                // probed axis takes the contact value.
                this.parameters_[PROBE_RESULT_PARAMETER + i] = i == axis ? contact : program[i];
            }

            this.parameters_[PROBE_SUCCESS_PARAMETER] = 1;
        }

        /// <summary>
        /// A motion belongs to the main program's block being run, also when a subroutine it
        /// called makes it.
        /// </summary>
        private void AddFeed(NcFeed feed)
        {
            feed.ToolNumber = this.machineState_.ToolNumber;
            feed.AttachmentNumber = this.machineState_.AttachmentNumber;
            feed.TiltKinematicsEnabled = this.machineState_.TiltKinematicsEnabled;
            // Each feed carries the tool, attachment and tilt state in force when it was made, and
            // a scale from machine units to the current program units.
            feed.MachineToProgramLinearScale = this.machineUnits_.GetConversionTo(this.programUnits_);
            this.topBlock_.AddFeed(feed);
            this.topBlock_.OriginIndex = this.machineState_.OriginIndex;
            // Recording the block lets later code tell which block made the latest motion.
            this.motionBlock_ = this.topBlock_;
        }

        #endregion
    }
}
