/*
 * Tint command kinds: version and gain queries, plain and forced updates, gain assignment and
 * restore.
 */
namespace ControlUpdateTool.Tint
{
    public enum TintCommandType
    {
        QueryVersion,
        QueryGains,
        UpdateTint,
        ForceUpdateTint,
        AssignFirmwareGains,
        AssignBackupGains,    
        RestoreGainsFromBackup,
    }
}
