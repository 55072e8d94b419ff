/*
 * Pairs a firmware descriptor with the path of its package archive and builds a display label from
 * the descriptor's controller version and architecture. The label is recomputed on every read of
 * VersionString.
 */
using Solsarel.Cnc.Machine.Launching;


namespace ControlUpdateTool.Control
{
    public class ControlFileDescriptor
    {
        #region construction

        public ControlFileDescriptor(ControlFirmwareDescriptor controlFirmwareConfig, string archiveFilepath)
        {
            ControlFirmwareConfig = controlFirmwareConfig;
            ArchiveFilePath = archiveFilepath;
        }

        #endregion construction

        #region properties

        public string VersionString
        {
            get
            {
                return GetVersionString();
            }
        }

        public ControlFirmwareDescriptor ControlFirmwareConfig { get; }

        public string ArchiveFilePath { get; }

        #endregion properties

        #region private methods

        private string GetVersionString()
        {
            // The cast to object forces a plain reference null check, which skips any == operator
            // overload on the version type. With no version the label is empty, even when an
            // architecture is known.
            if ((object)ControlFirmwareConfig?.ControllerVersion == null)
            {
                return string.Empty;
            }

            // The label is the version text followed by the architecture in parentheses, for
            // example "V (x86_64)" for version text V.
            return ControlFirmwareConfig?.ControllerVersion?.VersionString + $" ({ControlFirmwareConfig?.Architecture})";
        }

        #endregion private methods

        #region fields

        public bool RequiresBootAndInitToApply { get; set; }

        #endregion fields
    }
}
