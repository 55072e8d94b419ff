/*
 * Prepares a G-code program before it runs by identifying the post-processor that produced it from
 * its comments, recording probe and wizard hints, and optionally rewriting it in up to three
 * passes. MachineNcPreconverter.CheckAndConvertFile drives everything. The passes are legacy probe
 * remapping, rotary B-axis inversion and attachment-variable correction. Each pass receives the
 * previous pass's output when that pass changed something, and marks its own output with a leading
 * comment; the inversion and attachment passes check for their markers before running.
 * WorkspaceProgressHelper rescales progress values into fixed bands of an overall workspace
 * progress bar.
 */
using Solsarel.Core.Factory;
using Solsarel.Cnc.Interp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using Solsarel.Core.Tasks;
using Solsarel.Core;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Holds only the injected factory and post list; each call builds its own interpreter
    /// instances, so no parse context carries over between calls.
    /// </summary>
    public class MachineNcPreconverter : INcPreConverter
    {
        /// <summary>
        /// Upper-case letter matched against motion lines after they are upper-cased;
        /// InvertRotaryAxes uses its first character to find where the B word starts.
        /// </summary>
        private static string B_STR = "B".ToUpperInvariant();
        /// <summary>
        /// Marker comment prepended after the attachment pass; its presence in any comment makes
        /// CheckAndConvertFile skip that pass.
        /// </summary>
        private const string MACHINE_GUI_CONVERTED_STR = "MACHINE_INT_CONV_1.0";
        /// <summary>
        /// Marker comment prepended after the rotary inversion pass; its presence in any comment
        /// makes CheckAndConvertFile skip inversion.
        /// </summary>
        private const string ROTARY_INV_STR = "MACHINE_ROT_INV_1.0";
        /// <summary>
        /// Marker comment prepended when ConvertLegacyProbeRemaps changed at least one line.
        /// </summary>
        private const string PROBE_REMAP_CONVERTED_STR = "MACHINE_PROBE_REMAP_CONV_1.0";
        private readonly IFactory<INcInterp, NcInterpFactoryArgs> interpFactory_;
        private readonly IEnumerable<INcPostMetaDataProvider> recognizedPosts_;

        /// <summary>
        /// Replacement texts that point Z and F words at HAL pin parameters instead of numbered
        /// parameters; OPH and RAPH replace Z heights, FEED and PFEED replace feed words.
        /// </summary>
        private const string ATT_OPH = "Z#<_hal[att-oph]>";
        private const string ATT_RAPH = "Z#<_hal[att-raph]>";
        private const string ATT_FEED = "F#<_hal[att-feed]>";
        private const string ATT_PFEED = "F#<_hal[att-pfeed]>";

        /// <summary>
        /// interpFactory is required; recognizedPosts may be null, in which case no post is
        /// recognized and the Unknown defaults apply.
        /// </summary>
        public MachineNcPreconverter(IFactory<INcInterp, NcInterpFactoryArgs> interpFactory, IEnumerable<INcPostMetaDataProvider> recognizedPosts)
        {
            this.interpFactory_ = interpFactory ?? throw new ArgumentNullException(nameof(interpFactory));
            this.recognizedPosts_ = recognizedPosts;
        }

        /// <summary>
        /// Returns null if cancellation is seen after any conversion pass; otherwise the result
        /// always carries post metadata, and ConvertedContents is set only when
        /// FileContentsConverted is true. With skipConversion set, post detection and hint parsing
        /// still run and only the rewrites are skipped.
        /// </summary>
        public NcPreConverterResult CheckAndConvertFile(string[] originalContents, bool skipConversion, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress)
        {
            NcPreConverterResult ncPreConverterResult = new NcPreConverterResult();
            INcInterp nciObj = this.interpFactory_.Create(new NcInterpFactoryArgs());
            // Keeps only the comment text of each normalized line; the query is deferred, so it is
            // re-evaluated each time source is enumerated.
            IEnumerable<string> source = nciObj.GetAllNormalizedContents(originalContents).Where(x => !string.IsNullOrEmpty(x.Comment)).Select(x => x.Comment);
            NcPostMetaData ncPostMetaData = null;
            if (this.recognizedPosts_ != null)
            {
                // The first provider returning non-null metadata wins, so the order of
                // recognizedPosts_ decides between posts that could both match.
                foreach (INcPostMetaDataProvider nmdp in this.recognizedPosts_)
                {
                    ncPostMetaData = nmdp.GetProgramMetaData(source);
                    if (ncPostMetaData != null)
                    {
                        ncPreConverterResult.PostMetaData = ncPostMetaData;
                        break;
                    }
                }
            }
            // Unrecognized files get both attachment flags set, so the attachment pass runs on
            // them unless skipConversion is set or the marker is present.
            if (ncPostMetaData == null)
            {
                //default to unknown post
                ncPostMetaData = new NcPostMetaData
                {
                    PostName = "Unknown",
                    NeedsAttachmentVariableUpdate = true,
                    NeedsAttachmentChangeUpdate = true
                };
            }
            ncPreConverterResult.PostMetaData = ncPostMetaData;
            // Must run after the final metadata object is chosen, because the wizard entry is
            // added to that object's MetaData list.
            ApplyWizardMetaData(source, ncPostMetaData);
            // Comments that don't parse as key/value pairs with this post's assignment operators
            // are dropped here.
            IEnumerable<KeyValuePair<string, string>?> parsedComments = source.Select(x => x.ParseForKvp(ncPostMetaData.AssignmentOperators)).Where(x => x != null);
            bool hadRectangularProbeHint = false;
            // Hints are applied in comment order, so a Diameter comment after the size comments
            // replaces a rectangular hint, and a valid rectangular hint replaces an earlier
            // Diameter one.
            foreach (KeyValuePair<string, string>? kvpN in parsedComments)
            {
                if (kvpN == null)
                {
                    continue;
                }
                KeyValuePair<string, string> kvp = kvpN.Value;

                if (kvp.Key.CompareLowerNoWhitespace("Diameter"))
                {
                    // A value that doesn't parse as a double leaves the current hinter unchanged.
                    if (double.TryParse(kvp.Value, out double diameter))
                    {
                        ncPostMetaData.ProbeHinter = new RoundProbeHinter(diameter);
                    }
                }
                else if (kvp.Key.CompareLowerNoWhitespace("SizeX") ||
                    kvp.Key.CompareLowerNoWhitespace("SizeY") ||
                    kvp.Key.CompareLowerNoWhitespace("Profile"))
                {
                    // The rectangular hint is built from all parsed comments at once, so it is
                    // computed only on the first SizeX, SizeY or Profile key.
                    if (!hadRectangularProbeHint)
                    {
                        RectangularProbeHinter hint = ParseCommentsForRectangularProbeHinter(parsedComments);
                        if (hint != null)
                        {
                            //only use this hint if we could find one, otherwise don't
                            //change the hint we already have, even if its null
                            ncPostMetaData.ProbeHinter = hint;
                        }
                        hadRectangularProbeHint = true;
                    }
                }
            }
            // Probe remapping always reads the original contents; the later passes take its output
            // when it changed something.
            if (!skipConversion)
            {
                NcPreConverterResult probeRemapResult = ConvertLegacyProbeRemaps(nciObj,
                    originalContents,
                    cancellationToken,
                    progress);

                // ConvertLegacyProbeRemaps returns a partial result without contents on
                // cancellation, so the token is checked here before using that result.
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                if (probeRemapResult?.FileContentsConverted == true)
                {
                    ncPreConverterResult.FileContentsConverted = true;
                    ncPreConverterResult.ConvertedContents = probeRemapResult.ConvertedContents;
                }
            }
            // Inversion runs only for posts that ask for it, and the marker check reads the
            // comments of the original contents.
            if (!skipConversion && ncPostMetaData?.NeedsRotaryInversion == true)
            {
                //is this file already inverted?
                bool alreadyInverted = false;
                foreach (string cmt in source)
                {
                    if (cmt.Contains(ROTARY_INV_STR))
                    {
                        alreadyInverted = true; break;
                    }
                }
                if (!alreadyInverted)
                {
                    // Input is the remapped contents if the remap pass changed anything, so the
                    // passes build on each other.
                    NcPreConverterResult fix = InvertRotaryAxes(nciObj,
                        ncPreConverterResult.FileContentsConverted ? ncPreConverterResult.ConvertedContents : originalContents, 
                        cancellationToken,
                        progress);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        //the cancellation token was canceled, abort everything
                        return null;
                    }
                    if (fix?.FileContentsConverted == true)
                    {
                        ncPreConverterResult.ConvertedContents = fix.ConvertedContents;
                        ncPreConverterResult.FileContentsConverted = true;
                    }
                }

            }
            // Runs when either attachment flag is set; both are true for unrecognized posts.
            if (!skipConversion && 
                ncPostMetaData != null && 
                (ncPostMetaData.NeedsAttachmentVariableUpdate || 
                ncPostMetaData.NeedsAttachmentChangeUpdate))
            {
                //is this file already corrected?
                bool alreadyCorrected = false;
                foreach (string cmt in source)
                {
                    if (cmt.Contains(MACHINE_GUI_CONVERTED_STR))
                    {
                        alreadyCorrected = true;
                        break;
                    }
                }
                if (!alreadyCorrected)
                {
                    // Takes the output of whichever earlier pass last changed the file, or the
                    // original contents if none did.
                    NcPreConverterResult fix = CorrectAttachmentBehavior(ncPreConverterResult.FileContentsConverted ? ncPreConverterResult.ConvertedContents : originalContents,
                        cancellationToken, progress);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        //the cancellation token was canceled, abort everything
                        return null;
                    }
                    // A null fix here comes only from null input, since cancellation is handled
                    // just above.
                    if (fix != null && fix.FileContentsConverted)
                    {
                        ncPreConverterResult.FileContentsConverted = fix.FileContentsConverted;
                        ncPreConverterResult.ConvertedContents = fix.ConvertedContents;
                    }
                }
            }
            return ncPreConverterResult;
        }

        /// <summary>
        /// Rebuilds every line from its normalized command plus its comment in parentheses, so when
        /// any line converts the whole file comes back in normalized form. When none converts,
        /// ConvertedContents stays null and the caller keeps its own contents. Null input yields an
        /// empty, unconverted result.
        /// </summary>
        private static NcPreConverterResult ConvertLegacyProbeRemaps(INcInterp interp,
            string[] originalContents,
            CancellationToken cancellationToken,
            IProgress<BackgroundTaskProgress> progress)
        {
            NcPreConverterResult result = new NcPreConverterResult();
            if (originalContents == null)
            {
                return result;
            }

            List<NcNormalizedLine> normalizedLines = interp.GetAllNormalizedContents(originalContents).ToList();
            // Capacity leaves room for the marker line inserted at index 0.
            List<string> convertedContents = new List<string>(normalizedLines.Count + 1);
            for (int i = 0; i < normalizedLines.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    // Returns the partial result without ConvertedContents; the caller checks the
                    // token itself and discards it.
                    return result;
                }

                NcNormalizedLine normalizedLine = normalizedLines[i];
                // The out value is added to the output whether or not TryConvert succeeded; only a
                // true return marks the file as converted.
                if (LegacyProbeRemapConverter.TryConvert(normalizedLine.Command ?? string.Empty, out string remapped))
                {
                    result.FileContentsConverted = true;
                }

                if (!string.IsNullOrEmpty(normalizedLine.Comment))
                {
                    remapped = remapped + "(" + normalizedLine.Comment + ")";
                }

                convertedContents.Add(remapped);

                if (progress != null)
                {
                    progress.Report(new BackgroundTaskProgress()
                    {
                        TotalProgress = normalizedLines.Count == 0
                            ? 100
                            : (int)(((i + 1) / (double)normalizedLines.Count) * 100)
                    });
                }
            }

            if (result.FileContentsConverted)
            {
                convertedContents.Insert(0, $"({PROBE_REMAP_CONVERTED_STR})");
                result.ConvertedContents = convertedContents.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Detects two wizard flags by case-insensitive substring search over every comment. When
        /// either flag is present, one WizardProgramMetaData entry recording both is added; nothing
        /// is added when neither appears. The MetaData property is cast to List&lt;object&gt;, so
        /// it must hold that type.
        /// </summary>
        private static void ApplyWizardMetaData(IEnumerable<string> comments, NcPostMetaData postMetaData)
        {
            if (postMetaData == null || comments == null)
            {
                return;
            }

            // The null-conditional call handles null comments: for a null x the comparison is null
            // >= 0, which is false.
            bool requiresWorkProbeDown = comments.Any(x => x?.IndexOf("SOLSAREL_WIZARD_REQUIRES_WORK_PROBE_DOWN",
                StringComparison.OrdinalIgnoreCase) >= 0);
            bool singleUseWizard = comments.Any(x => x?.IndexOf("SOLSAREL_WIZARD_SINGLE_USE",
                StringComparison.OrdinalIgnoreCase) >= 0);

            if (requiresWorkProbeDown || singleUseWizard)
            {
                ((List<object>)postMetaData.MetaData).Add(new WizardProgramMetaData()
                {
                    RequiresWorkProbeDown = requiresWorkProbeDown,
                    SingleUseWizard = singleUseWizard
                });
            }
        }

        /// <summary>
        /// Scans every pair, with later SizeX or SizeY values overwriting earlier ones. Returns a
        /// hinter only when Profile is Rectangle and both SizeX and SizeY parse; e.g. Profile
        /// Rectangle, SizeX 50, SizeY 30 gives Width 50 and Height 30, while a missing SizeY gives
        /// null.
        /// </summary>
        private static RectangularProbeHinter ParseCommentsForRectangularProbeHinter(IEnumerable<KeyValuePair<string, string>?> kvps)
        {
            RectangularProbeHinter ret = new RectangularProbeHinter();
            bool hadProfile = false;
            bool hadWidth = false;
            bool hadHeight = false;

            foreach (var kvp in kvps.Where(x => x.HasValue))
            {
                //look for standard profile shape information
                if (kvp.Value.Key.CompareLowerNoWhitespace("Profile") &&
                     kvp.Value.Value.CompareLowerNoWhitespace("Rectangle"))
                {
                    hadProfile = true;
                }
                else if (kvp.Value.Key.CompareLowerNoWhitespace("SizeX"))
                {
                    if (double.TryParse(kvp.Value.Value, out double width))
                    {
                        ret.Width = width;
                        hadWidth = true;
                    }
                }
                else if (kvp.Value.Key.CompareLowerNoWhitespace("SizeY"))
                {
                    if (double.TryParse(kvp.Value.Value, out double height))
                    {
                        ret.Height = height;
                        hadHeight = true;
                    }
                }
            }
            if (hadProfile && hadWidth && hadHeight)
            {
                //only return this hinter if we had all the information we needed
                return ret;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the file motion by motion: lines before each motion block are copied unchanged,
        /// and each motion line containing a B word has that word's sign flipped, with an M8 line
        /// inserted before the first motion. The marker line and ConvertedContents are set only
        /// when at least one B word changed, so otherwise the M8 insertion is discarded as well.
        /// Returns null for null input or cancellation.
        /// </summary>
        private static NcPreConverterResult InvertRotaryAxes(INcInterp interp, string[] originalContents, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress)
        {
            //we need to parse and invert some axis codes
            NcCodeBlock block = default;
            List<string> queue = new List<string>();
            NcPreConverterResult ret = new NcPreConverterResult();
            BackgroundTaskProgress taskProgress = new BackgroundTaskProgress();
            if (originalContents == null)
            {
                return null;
            }
            //run through the file to get the context right
            interp.ParseUntilLine(originalContents, null, string.Empty, string.Empty, 1, cancellationToken, progress);

            int lineIndex = 0;
            bool hadM8 = false;
            //start parsing
            while (lineIndex < originalContents.Length)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    //the cancellation token was canceled, abort everything
                    return null;
                }
                //parse until next motion command
                if (interp.ContinueParsingUntilNextMotion(ref block) == NcInterpCode.Complete && block != null)
                {
                    //put all normal code into the queue
                    for (; lineIndex < block.LineNumber - 1; lineIndex++)
                    {
                        // block.LineNumber is 1-based, so copying stops just before the motion
                        // line and leaves lineIndex on it.
                        queue.Add(originalContents[lineIndex]);
                    }
                    if (!hadM8)
                    {
                        queue.Add("M8");
                        hadM8 = true;
                    }

                    //check the axis correction
                    int bIndex = 0;
                    // The rewritten line is built from this whitespace-free, upper-cased copy, so
                    // converted lines lose their spacing and lower-case letters, comments
                    // included.
                    string currentLine = originalContents[lineIndex].RemoveWhiteSpace().ToUpperInvariant();
                    if (currentLine.Contains(B_STR))
                    {
                        ret.FileContentsConverted = true;
                        StringBuilder sb = new StringBuilder();
                        // Copies everything before the first B; since the line contains B, this
                        // loop stops on it.
                        for (; currentLine[bIndex] != B_STR[0]; bIndex++)
                        {
                            sb.Append(currentLine[bIndex]);
                        }
                        sb.Append(B_STR);
                        bIndex++;

                        // The first character after B picks one of four cases: a minus sign is
                        // dropped, a digit or point gets a leading minus, and a #-parameter or
                        // bracket expression is wrapped as [-1*...]. Examples: B45 becomes B-45,
                        // B-30 becomes B30, B#<ANGLE> becomes B[-1*#<ANGLE>], and B[#1+2] becomes
                        // B[-1*[#1+2]].
                        if (currentLine[bIndex] == '-')
                        {
                            bIndex++;
                        }
                        else if (currentLine[bIndex] == '.' || currentLine[bIndex] >= '0' && currentLine[bIndex] <= '9')
                        {
                            //positive constant, flip it
                            sb.Append(string.Format("-{0}", currentLine[bIndex]));
                            bIndex++;
                        }
                        else if (currentLine[bIndex] == '#')
                        {
                            //parameter, multiple by negative 1
                            sb.Append(string.Format("[-1*{0}", currentLine[bIndex++]));
                            if (currentLine[bIndex] == '<')
                            {
                                while (currentLine[bIndex] != '>')
                                {
                                    sb.Append(currentLine[bIndex++]);
                                }
                                sb.Append(">]");
                                bIndex++;
                            }
                        }
                        else if (currentLine[bIndex] == '[')
                        {
                            //expression, multiple by negative 1
                            sb.Append(string.Format("[-1*{0}", currentLine[bIndex++]));
                            // Copies the expression up to the first closing bracket.
                            while (currentLine[bIndex] != ']')
                            {
                                sb.Append(currentLine[bIndex++]);
                            }
                            sb.Append("]]");
                            bIndex++;
                        }
                        //add the rest of the axis code
                        if (bIndex < currentLine.Length)
                        {
                            // Everything after the handled prefix, including other words on the
                            // line, is appended unchanged.
                            sb.Append(currentLine.Substring(bIndex));
                        }
                        queue.Add(sb.ToString());
                    }
                    else
                    {
                        //just add it back
                        queue.Add(originalContents[lineIndex]);
                    }
                }
                else
                {
                    //there are no more motion codes starting at the line index, just add the rest of the lines
                    for (; lineIndex < originalContents.Length; lineIndex++)
                    {
                        if (originalContents.Contains("M2"))
                        {
                            queue.Add("M9");
                        }
                        queue.Add(originalContents[lineIndex]);
                    }

                    break;
                }
                lineIndex++;
                taskProgress.TotalProgress = (int)(((double)lineIndex / (double)originalContents.Length) * 50);
                if (progress != null)
                {
                    progress.Report(taskProgress);
                }
            }
            if (ret.FileContentsConverted)
            {
                queue.Insert(0, $"({ROTARY_INV_STR})");
                ret.ConvertedContents = queue.ToArray();
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds each normalized line as its command plus a parenthesized comment, appending L1
        /// to M106 commands that lack it and replacing two sets of numbered attachment parameters
        /// with HAL pin references. As in the other passes, ConvertedContents is set, with the
        /// marker prepended, only when something changed. Null input or cancellation returns null.
        /// </summary>
        private NcPreConverterResult CorrectAttachmentBehavior(string[] originalContents, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress)
        {
            List<string> queue = new List<string>();
            NcPreConverterResult ret = new NcPreConverterResult();
            BackgroundTaskProgress taskProgress = new BackgroundTaskProgress();
            if (originalContents == null)
            {
                return null;
            }
            // Uses a fresh interpreter rather than the one created in CheckAndConvertFile.
            IEnumerable<NcNormalizedLine> lines = this.interpFactory_.Create(new NcInterpFactoryArgs()).GetAllNormalizedContents(originalContents);
            // Progress is divided by the raw line count, not the normalized line count.
            double total = originalContents.Length;
            int current = 0;
            foreach (var nncl in lines)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    //the cancellation token was canceled, abort everything
                    return null;
                }
                //tool ops
                string line = nncl.Command ?? "";
                // Any command containing M106 and no L1 anywhere gets L1 appended at its end; e.g.
                // M106P2 becomes M106P2L1.
                if (line.Contains("M106") && !line.Contains("L1"))
                {
                    //we add the L1 parameter to any use of tool operation custom commands automatically
                    line += "L1";
                    ret.FileContentsConverted = true;
                }
                //#4610/4608 -> z#<_hal[att-raph]>/f#<_hal[att-feed]> 1st gen attachment fix
                string tmp1 = line.Replace("Z#4610", ATT_RAPH).Replace("Z[-#4611]", ATT_OPH).Replace("F#[4608]", ATT_FEED).Replace("F#4608", ATT_FEED)
                                                                                                                                   .Replace("F#[4609]", ATT_PFEED).Replace("F#4609", ATT_PFEED);
                // Comparing with the unreplaced line detects whether any replacement happened;
                // e.g. G0Z#4610 becomes G0Z#<_hal[att-raph]>, and both G1F#[4608] and G1F#4608
                // become G1F#<_hal[att-feed]>.
                if (tmp1 != line)
                {
                    ret.FileContentsConverted = true;
                    line = tmp1;
                }

                // The second set does the same for parameters 4633 to 4636; a replacement from
                // either set marks the file converted.
                string tmp2 = line.Replace("Z#4635", ATT_RAPH).Replace("Z[-#4636]", ATT_OPH).Replace("F#[4633]", ATT_FEED).Replace("F#4633", ATT_FEED)
                                                                                                                                   .Replace("F#[4634]", ATT_PFEED).Replace("F#4634", ATT_PFEED);
                if (tmp2 != line)
                {
                    ret.FileContentsConverted = true;
                    line = tmp2;
                }
                if (!string.IsNullOrEmpty(nncl.Comment))
                {
                    //add the comment back
                    line = line + "(" + nncl.Comment + ")";
                }
                queue.Add(line);
                current++;
                taskProgress.TotalProgress = (int)(((double)current / total) * 50 + 50);
                if (progress != null)
                {
                    progress.Report(taskProgress);
                }
            }
            if (ret.FileContentsConverted)
            {
                queue.Insert(0, $"({MACHINE_GUI_CONVERTED_STR})");
                ret.ConvertedContents = queue.ToArray();
            }
            return ret;
        }
    }

    /// <summary>
    /// Forwards progress reports after rescaling them into a band of an overall workspace bar
    /// chosen by ProgressState.
    /// </summary>
    public class WorkspaceProgressHelper : IProgress<BackgroundTaskProgress>
    {
        private IProgress<BackgroundTaskProgress> progress_;
        public WorkspaceProgressState ProgressState { get; set; }

        public WorkspaceProgressHelper(IProgress<BackgroundTaskProgress> progress)
        {
            // The wrapped reporter is required because every Report call forwards to it.
            this.progress_ = progress ?? throw new ArgumentNullException(nameof(progress));
        }

        /// <summary>
        /// Uploading maps 0 to 100 onto 90 to 100, and any other state maps it onto 0 to 80; e.g.
        /// 50 becomes 95 while uploading and 40 otherwise. The value passed in is modified before
        /// it is forwarded.
        /// </summary>
        public void Report(BackgroundTaskProgress value)
        {
            if (this.ProgressState == WorkspaceProgressState.Uploading)
            {
                value.TotalProgress = 90 + (int)((value.TotalProgress / 100.0) * 10);
                this.progress_.Report(value);
            }
            else
            {
                value.TotalProgress = (int)((value.TotalProgress / 100.0) * 80);
                this.progress_.Report(value);
            }

        }
    }
}
