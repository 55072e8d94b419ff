namespace Solsarel.Cnc.Machine.Automatic
{
    internal interface ITpShadowCaptureArchiver
    {
        /// <summary>
        /// Builds an archive from a received capture inside the bundle directory and returns the
        /// result.
        /// </summary>
        TpShadowCaptureArchiveResult Create(string bundleDirectory, string controllerNcPath, TpShadowReceivedCapture capture);
    }
}
