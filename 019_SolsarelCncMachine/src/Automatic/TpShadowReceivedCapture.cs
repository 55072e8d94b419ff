namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// A trajectory capture received from the controller: its id, the trace and manifest files in
    /// the bundle directory, how it ended, and, once archived, the archive holding it.
    /// </summary>
    public sealed class TpShadowReceivedCapture
    {
        public TpShadowReceivedCapture(
            string captureId,
            string tracePath,
            string manifestPath,
            TpShadowCaptureDisposition disposition,
            bool captureComplete,
            bool bundleMetadataComplete,
            string archivePath,
            bool looseArtifactsRemoved)
        {
            CaptureId = captureId;
            TracePath = tracePath;
            ManifestPath = manifestPath;
            Disposition = disposition;
            CaptureComplete = captureComplete;
            BundleMetadataComplete = bundleMetadataComplete;
            ArchivePath = archivePath;
            LooseArtifactsRemoved = looseArtifactsRemoved;
        }

        public string CaptureId { get; }
        public string TracePath { get; }
        public string ManifestPath { get; }
        public TpShadowCaptureDisposition Disposition { get; }
        public bool CaptureComplete { get; }
        public bool BundleMetadataComplete { get; }
        public string ArchivePath { get; }
        public bool LooseArtifactsRemoved { get; }

        /// <summary>
        /// The same capture, now kept in the archive at the given path.
        /// </summary>
        public TpShadowReceivedCapture WithArchive(string archivePath, bool looseArtifactsRemoved)
        {
            return new TpShadowReceivedCapture(CaptureId, TracePath, ManifestPath, Disposition,
                CaptureComplete, BundleMetadataComplete, archivePath, looseArtifactsRemoved);
        }
    }
}
