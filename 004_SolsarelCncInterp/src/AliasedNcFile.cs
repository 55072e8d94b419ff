namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// An interpreted file together with the paths of its copies in the local NC repository and on
    /// the controller.
    /// </summary>
    public class AliasedNcFile
    {
        public NcFile File { get; set; }

        public string RepositoryPath { get; set; }

        public string RemotePath { get; set; }
    }
}
