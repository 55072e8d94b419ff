namespace Solsarel.Cnc.Interp
{
    using System;
    using System.Threading;
    using Solsarel.Core.Tasks;

    /// <summary>
    /// Recognizes a program's post-processor and rewrites the program where the machine needs it.
    /// </summary>
    public interface INcPreConverter
    {
        NcPreConverterResult CheckAndConvertFile(string[] originalContents, bool skipConversion, CancellationToken cancellationToken, IProgress<BackgroundTaskProgress> progress);
    }
}
