/*
 * Lists the kinds of tool motion a cutting path can contain.
 */
namespace Solsarel.Cnc.Cam;

public enum MotionType
{
    Rapid,
    LeadIn,
    LeadOut,
    Overcut,
    Feed,
    Drill,
}
