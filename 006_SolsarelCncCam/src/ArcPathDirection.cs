/*
 * Names the two turning senses an arc path segment can take.
 */
namespace Solsarel.Cnc.Cam;

public enum ArcPathDirection { Clockwise, Counterclockise }
