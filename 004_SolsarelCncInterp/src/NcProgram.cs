namespace Solsarel.Cnc.Interp
{
    using System.Collections.Generic;

    /// <summary>
    /// A program opened in a workspace: its interpreted main file, the subroutine files it calls,
    /// the interpreter's result and what the post-processor metadata says about it.
    /// </summary>
    public class NcProgram
    {
        public NcProgramRunType RunType { get; set; }

        /// <summary>
        /// For a restart program, the main program it was built from; null for a main program.
        /// </summary>
        public NcProgram RestartSourceProgram { get; set; }

        public AliasedNcFile InterpMainFile { get; set; }

        public List<AliasedNcFile> SubroutineFiles { get; set; }

        public NcInterpCode InterpCode { get; set; }

        public string InterpErrorMessage { get; set; }

        public NcPostMetaData PostMetaData { get; set; }

        public bool ProgramHasPlasma { get; set; }

        public int PlasmaPierceCount { get; set; }
    }
}
