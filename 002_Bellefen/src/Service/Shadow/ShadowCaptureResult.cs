/*
 * Holds, read-only, what the receiver learned about one published capture: where its trace and
 * manifest lie and how the manifest classified it.
 */
namespace Bellefen.Service.Shadow
{
    /// <summary>
    /// A received capture: its published trace and manifest and what the manifest says of it.
    /// </summary>
    public sealed class ShadowCaptureResult
    {
        /// <summary>
        /// ShadowArtifactReceiver passes the lowercase hex id and the final .trace and .manifest
        /// paths; the constructor stores every value without checking it.
        /// </summary>
        public ShadowCaptureResult(string captureId, string tracePath, string manifestPath,
            ShadowCaptureDisposition disposition, bool captureComplete, bool bundleMetadataComplete)
        {
            CaptureId = captureId;
            TracePath = tracePath;
            ManifestPath = manifestPath;
            Disposition = disposition;
            CaptureComplete = captureComplete;
            BundleMetadataComplete = bundleMetadataComplete;
        }

        public string CaptureId { get; }
        public string TracePath { get; }
        public string ManifestPath { get; }
        public ShadowCaptureDisposition Disposition { get; }
        public bool CaptureComplete { get; }
        public bool BundleMetadataComplete { get; }
    }
}
