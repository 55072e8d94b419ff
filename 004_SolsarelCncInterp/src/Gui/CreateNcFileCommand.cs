/*
 * Carries the text of a program to be turned into an NC file, along with an optional title root,
 * an optional progress sink and an optional callback that takes a string.
 */
using System;

namespace Solsarel.Cnc.Interp.Gui
{
    public class CreateNcFileCommand
    {
        public string ProgramContents { get; }

        public string TitleRoot { get; }

        public IProgress<NcLoadProgress> Progress { get; }

        internal Action<string> FileCreated { get; }

        public CreateNcFileCommand(
            string programContents,
            string titleRoot = null,
            IProgress<NcLoadProgress> progress = null,
            Action<string> fileCreated = null)
        {
            // Empty contents are rejected the same way as null ones, both with
            // ArgumentNullException.
            if (String.IsNullOrEmpty(programContents))
            {
                throw new ArgumentNullException(nameof(programContents));
            }

            this.ProgramContents = programContents;
            this.TitleRoot = titleRoot;
            this.Progress = progress;
            this.FileCreated = fileCreated;
        }
    }
}
