/*
 * Enum kinds of command: one for the EtherCAT master, three for the control.
 */
namespace ControlUpdateTool.Control
{
    public enum EthercatMasterCommandType
    {
        UpdateSlaves
    }


    public enum ControlCommandType
    {
        QueryVersion,
        InstallDebPkgs,
        UpdateFlashMachineConfig,
    }
}
