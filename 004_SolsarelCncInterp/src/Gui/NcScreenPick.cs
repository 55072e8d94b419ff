using System;

namespace Solsarel.Cnc.Interp.Gui
{
    /// <summary>
    /// Chooses what a mouse click picks in the NC graphic display among candidate points on the
    /// screen: the one nearest the cursor within the pick radius, the one in front (smaller depth)
    /// when two are equally near. Points outside the view's depth range (0 to 1) are not seen.
    /// </summary>
    public class NcScreenPick
    {
        /// <summary>How far from the cursor, in pixels, a point can still be picked.</summary>
        public const double PICK_RADIUS = 10.0;

        /// <summary>Distances closer than this, in pixels, count as equal.</summary>
        private const double SAME_DISTANCE = 0.5;

        private readonly double x_;
        private readonly double y_;
        private double bestDistance_ = double.PositiveInfinity;
        private double bestDepth_ = double.PositiveInfinity;

        /// <summary>The cursor in view pixels from the top-left; screen points are given from the bottom-left.</summary>
        public NcScreenPick(double mouseX, double mouseY, double viewHeight)
        {
            x_ = mouseX;
            y_ = viewHeight - mouseY;
        }

        /// <summary>Whether the point beats every point considered before; it then becomes the best.</summary>
        public bool TryConsider(double screenX, double screenY, double depth)
        {
            if (double.IsNaN(screenX) || double.IsNaN(screenY) || !(depth >= 0 && depth <= 1))
            {
                return false;
            }

            double distance = Math.Sqrt((screenX - x_) * (screenX - x_) + (screenY - y_) * (screenY - y_));
            if (distance > PICK_RADIUS)
            {
                return false;
            }

            bool nearer = distance < bestDistance_ - SAME_DISTANCE;
            bool inFront = Math.Abs(distance - bestDistance_) <= SAME_DISTANCE && depth < bestDepth_;
            if (!nearer && !inFront)
            {
                return false;
            }

            bestDistance_ = distance;
            bestDepth_ = depth;
            return true;
        }
    }
}
