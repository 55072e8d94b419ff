/*
 * Lists the tools a path can be cut or marked with.
 */
namespace Solsarel.Cnc.Cam
{
    public enum ToolType
    {
        Plasma,
        Scriber,
        Marker,
    }
}
