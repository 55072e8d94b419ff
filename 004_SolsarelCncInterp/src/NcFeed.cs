/*
 * Describes the motions an interpreted block produces: a base record holding start and end
 * positions, G code, tool, attachment and scale, and subclasses for straight feeds, traverses,
 * arcs and zero-length GPIO markers. Each constructor sets FeedType. Straight feeds, traverses and
 * GPIO markers are all tagged Line and only arcs are tagged Arc, so the concrete class or FeedCode
 * is what tells the line kinds apart.
 */
namespace Solsarel.Cnc.Interp
{
    using Solsarel.Core.Numeric;

    /// <summary>
    /// Base type of NC feed motion
    /// </summary>
    public class NcFeed
    {
        public NcFeedType FeedType { get; set; }

        public Position StartPosition { get; set; }

        public Position EndPosition { get; set; }

        public GCode FeedCode { get; set; }

        public int ToolNumber { get; set; }

        public int AttachmentNumber { get; set; }
        public bool TiltKinematicsEnabled { get; set; }

        /// <summary>
        /// Defaults to 1, so a feed built without setting it leaves program lengths unscaled.
        /// </summary>
        public double MachineToProgramLinearScale { get; set; } = 1d;
    }

    /// <summary>
    /// Traditional CNC straight line motion (G0, G1)
    /// </summary>
    public class NcStraightFeed : NcFeed
    {
        /// <summary>
        /// Same body as NcStraightTraverse; only the class and the ToString label differ, and
        /// feedCode is stored without any check.
        /// </summary>
        public NcStraightFeed(Position startp, Position endp, GCode feedCode)
        {
            this.FeedType = NcFeedType.Line;
            this.StartPosition = startp;
            this.EndPosition = endp;
            this.FeedCode = feedCode;
        }

        public override string ToString()
        {
            // Shows only the end position's X, Y and Z, to six decimals; the start position and
            // the other axes are left out.
            return $"Straight Feed: X:{this.EndPosition.X:F6} Y{this.EndPosition.Y:F6} Z{this.EndPosition.Z:F6}";
        }
    }

    /// <summary>
    /// Traditional CNC straight traverse motion (G0)
    /// </summary>
    public class NcStraightTraverse : NcFeed
    {
        public NcStraightTraverse(Position startp, Position endp, GCode feedCode)
        {
            this.FeedType = NcFeedType.Line;
            this.StartPosition = startp;
            this.EndPosition = endp;
            this.FeedCode = feedCode;
        }

        public override string ToString()
        {
            return $"Traverse: X:{this.EndPosition.X:F6} Y{this.EndPosition.Y:F6} Z{this.EndPosition.Z:F6}";
        }
    }

    /// <summary>
    /// Traditional CNC Arc (G2, G3) motion
    /// </summary>
    public class NcArcFeed : NcFeed
    {
        public NcArcDirection Direction { get; set; }

        public int Turn { get; set; }

        public Position CenterPosition { get; set; }

        public Position HelixPitch { get; set; }

        public double Radius { get; set; }

        public NcInterpPlane Plane { get; set; }

        /// <summary>
        /// Stores every argument as given, with no check that the start and end points lie at the
        /// radius around the center.
        /// </summary>
        public NcArcFeed(Position startp, Position endp, Position centerp, Position helixPitch, double radius, int turn, NcArcDirection direction, NcInterpPlane plane, GCode feedCode)
        {
            this.FeedType = NcFeedType.Arc;
            this.StartPosition = startp;
            this.EndPosition = endp;
            this.CenterPosition = centerp;
            this.HelixPitch = helixPitch;
            this.Radius = radius;
            this.Turn = turn;
            this.Direction = direction;
            this.Plane = plane;
            this.FeedCode = feedCode;
        }

        public override string ToString()
        {
            // Shows end X, Y and Z, radius, direction, turns and plane; the center and the helix
            // pitch are left out.
            return $"Arc Feed: X:{this.EndPosition.X:F6} Y{this.EndPosition.Y:F6} Z{this.EndPosition.Z:F6} Radius:{this.Radius:F6} Direction:{this.Direction} Turns:{this.Turn} Ref Plane:{this.Plane}";
        }
    }

    /// <summary>
    /// LatheMill GPIO pulse marker feed (M64/M65).
    /// Represents 0-duration physical I/O event at the feed position.
    /// </summary>
    public class NcGpioFeed : NcFeed
    {
        public NcGpioFeedType GpioType { get; }

        /// <summary>
        /// Start and end are the same position, so the marker has zero length, and FeedCode is set
        /// to Undefined.
        /// </summary>
        public NcGpioFeed(Position position, NcGpioFeedType gpioType)
        {
            this.FeedType = NcFeedType.Line;
            this.StartPosition = position;
            this.EndPosition = position;
            this.FeedCode = GCode.Undefined;
            this.GpioType = gpioType;
        }
    }
}
