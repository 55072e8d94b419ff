namespace Solsarel.Cnc.Interp
{
    using System.Collections.Generic;

    /// <summary>
    /// Recognizes the programs of one post-processor from their comments; returns null for a
    /// program it does not recognize.
    /// </summary>
    public interface INcPostMetaDataProvider
    {
        NcPostMetaData GetProgramMetaData(IEnumerable<string> programComments);
    }
}
