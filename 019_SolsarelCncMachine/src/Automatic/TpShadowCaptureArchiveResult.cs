namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Where a capture was archived and whether its loose files were removed after that.
    /// </summary>
    public sealed class TpShadowCaptureArchiveResult
    {
        public TpShadowCaptureArchiveResult(string archivePath, bool looseArtifactsRemoved)
        {
            ArchivePath = archivePath;
            LooseArtifactsRemoved = looseArtifactsRemoved;
        }

        public string ArchivePath { get; }

        public bool LooseArtifactsRemoved { get; }
    }
}
