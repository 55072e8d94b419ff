namespace Solsarel.Cnc.Interp
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Solsarel.Core.Tasks;

    /// <summary>
    /// An NC program interpreter: reads a program with the subroutine files it calls into blocks
    /// with their motions, either whole or a step at a time.
    /// </summary>
    public interface INcInterp
    {
        /// <summary>
        /// The message of the last error, naming its line; empty when there was none.
        /// </summary>
        string SavedError { get; }

        /// <summary>
        /// The machine state where interpretation stands, and what the program did so far.
        /// </summary>
        NcMachineState MachineState { get; }

        /// <summary>
        /// The files read, keyed by path; the main file comes first.
        /// </summary>
        Dictionary<string, NcFile> FileTable { get; }

        NcInterpCode OpenFile(string filePath, NcPostMetaData postMetaData, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress);

        /// <summary>
        /// Splits each line into its command (upper case, without white space and comments) and
        /// its comment text.
        /// </summary>
        IEnumerable<NcNormalizedLine> GetAllNormalizedContents(string[] contents);

        /// <summary>
        /// Starts the given program text and interprets it up to, not including, the line with the
        /// given 1-based number. Subroutine files are looked up beside rootDirectoryPath and in the
        /// NC directories.
        /// </summary>
        NcInterpCode ParseUntilLine(string[] contents, NcPostMetaData postMetaData, string fileName, string rootDirectoryPath, int lineNumber, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress);

        /// <summary>
        /// Goes on from where the last call stopped until a block of the main file makes a motion,
        /// and gives that block. Returns Complete when one was found, EndOfProgram when the
        /// program ended first.
        /// </summary>
        NcInterpCode ContinueParsingUntilNextMotion(ref NcCodeBlock block);

        void SetNumberedParameters(IEnumerable<NcParameter> parameters);

        void SetNamedParameters(IEnumerable<NcParameter> parameters);

        void SetToolOffsets(IEnumerable<InterpToolOffset> toolOffsets);
    }
}
