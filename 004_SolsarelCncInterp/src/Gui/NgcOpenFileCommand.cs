namespace Solsarel.Cnc.Interp.Gui
{
    using System;

    /// <summary>
    /// Request to open an NGC program. Without a file path the handler asks the user for one,
    /// starting in InitialDirectory; SkipConversion opens a program the application wrote itself
    /// without rewriting it for the machine.
    /// </summary>
    public class NgcOpenFileCommand
    {
        public NgcOpenFileCommand(string initialDirectory, bool skipConversion, IProgress<NcLoadProgress> progress, string filePath)
        {
            this.InitialDirectory = initialDirectory;
            this.SkipConversion = skipConversion;
            this.Progress = progress;
            this.FilePath = filePath;
        }

        public string InitialDirectory { get; }

        public bool SkipConversion { get; }

        public IProgress<NcLoadProgress> Progress { get; }

        public string FilePath { get; }
    }
}
