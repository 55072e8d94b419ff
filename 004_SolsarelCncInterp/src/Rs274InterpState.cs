/*
 * Mutable state for the interpreter, holding the current file and line, loop and subroutine flags,
 * return values, skipping markers, and the tables of loaded files and subroutine offsets. The
 * constructor prepares ten subroutine contexts and empty tables so callers can use them right
 * away.
 */
using System.Collections.Generic;

namespace Solsarel.Cnc.Interp
{
    public class Rs274InterpState
    {
        public bool DefiningSubroutine { get; set; }
        public string SubroutineName { get; set; }
        public string RootDirectoryPath { get; set; }
        public string FileName { get; set; }
        public NcFile ActiveFile
        {
            get
            {
                // Looks up FileName in FileTable and returns null when it is absent; a null
                // FileName makes the dictionary lookup throw.
                if (FileTable != null && FileTable.TryGetValue(FileName, out NcFile fileVal))
                {
                    return fileVal;
                }
                return null;
            }
        }

        public int LineNumber { get; set; }
        public double TestValue { get; set; }
        public double ReturnValue { get; set; }
        public bool ValueReturned { get; set; }
        public bool BreakingLoop { get; set; }
        public bool ContinuingLoop { get; set; }
        public bool ExecutedIf { get; set; }
        public int CallLevel { get; set; }
        public string SkippingO { get; set; }
        public string SkippingToSub { get; set; }
        public int SkippingStartIndex { get; set; }
        public bool PercentFound { get; set; }
        public NcCommandBlock ExecutingBlock { get; set; }

        public NcSubroutineContext[] Contexts
        {
            get { return this.contexts_; }
        }

        /// <summary>
        /// Fixed at ten slots; callers cannot swap the array but can change its entries.
        /// </summary>
        private NcSubroutineContext[] contexts_ = new NcSubroutineContext[10];

        public Dictionary<string, NcSubroutineOffset> OffsetMap { get; set; }
        public Dictionary<string, NcFile> FileTable { get; set; }

        /// <summary>
        /// Exposed without a setter, so parameters are changed in place through the list.
        /// </summary>
        private List<double> subParameters_ = new List<double>();

        public List<double> SubroutineParameters
        {
            get { return this.subParameters_; }
        }

        public Rs274InterpState()
        {
            // Every slot starts filled, so no slot is null until a caller changes it.
            for (int i = 0; i < contexts_.Length; i++)
            {
                contexts_[i] = new NcSubroutineContext();
            }

            FileTable = new Dictionary<string, NcFile>();
            OffsetMap = new Dictionary<string, NcSubroutineOffset>();
        }
    }
}
