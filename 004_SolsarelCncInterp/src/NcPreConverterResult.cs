namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Outcome of checking a program before it is opened: the recognized post metadata and, when
    /// the program had to be rewritten, its new lines.
    /// </summary>
    public class NcPreConverterResult
    {
        public NcPostMetaData PostMetaData { get; set; }

        public bool FileContentsConverted { get; set; }

        public string[] ConvertedContents { get; set; }
    }
}
