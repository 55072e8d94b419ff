using Solsarel.Core;
using Solsarel.Core.Numeric;
using System;
using System.Linq;

namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// Provides the hinted probe position for a rectangular touch probe
    /// </summary>
    public class RectangularProbeHinter : IProbeHintProvider
    {
        /// <summary>
        /// A Number that represents an acceptable level of precision with floating point values
        /// </summary>
        private static readonly double PRECISION = Math.Pow(10, 6);

        /// <summary>
        /// The length of the rectangle that represents the touch probe
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// The height of the rectangle that represents the touch probe
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Given the parameters, gets the hinted value for the probe
        /// </summary>
        /// <param name="toolPosition">The position of the tool</param>
        /// <param name="tubeAxis">The tube axis of the tube being probed</param>
        /// <param name="toolAxis">The axis that is normal to the face of the rectangle, points towards the tool</param>
        /// <returns>The hinted value for the probe</returns>
        public Position GetProbedPosition(Position toolPosition, Position tubeAxis, Position toolAxis)
        {
            // The rectangle starts centred on the origin, so every later rotation turns it about
            // its own centre.
            Rectangle rectangle = Rectangle.CreateFromWidthAndHeight(new Vect2d(0, 0), Width, Height);
            Vect2d toolDirection, point;
            // Only an exact linear match with the X axis takes this branch; any other tube axis is
            // treated as running along Y.
            if (tubeAxis.LinearValueEquals(new Position(1, 0, 0, 0, 0, 0, 0, 0, 0)))
            {
                double angleRotated = toolPosition.A;
                // The A angle is negated before rotating, so the probe turns the opposite way to
                // the tool's A value.
                angleRotated = -angleRotated;
                rectangle = rectangle.GetRotated(angleRotated);
                // With the tube along X the work happens in the Y-Z plane: Vect2d.X holds Y and
                // Vect2d.Y holds Z.
                toolDirection = new Vect2d(toolAxis.Y, toolAxis.Z);
                // A tool axis with no Y or Z part normalizes to the zero vector, which collapses
                // the tool line to a single point.
                toolDirection = toolDirection.GetNormalized();
                double radiusLength = rectangle.GetLongestRadiusLength();

                // The line starts one corner distance above the tool in Z, which keeps its start
                // at or outside the rectangle when the tool sits on it.
                point = new Vect2d(toolPosition.Y, toolPosition.Z + radiusLength);
                // The segment runs twice the corner distance against the tool axis. For a 4 by 3
                // probe the corner distance is 2.5, so the line is 5 long.
                RectangleSide toolLine = new RectangleSide() { EndPoint1 = point, EndPoint2 = point + (-2 * radiusLength * toolDirection) };
                // Measuring from the line's upper end makes the hit on the side facing the tool
                // the closest one.
                Vect2d? intersectionPoint = rectangle.GetClosestIntersectionPoint(toolLine, toolLine.EndPoint1);
                // When nothing is hit the suggested height stays 0.
                double zHint = 0;
                if (intersectionPoint != null)
                {
                    zHint = intersectionPoint.Value.Y;
                }
                // W, U and V are always returned as zero, and only Z is replaced by the hint.
                return new Position(toolPosition.X, toolPosition.Y, zHint, toolPosition.A, toolPosition.B, toolPosition.C, 0.0, 0, 0);
            }
            else
            {
                // This branch uses the B angle and the X-Z plane in place of A and Y-Z.
                double angleRotated = toolPosition.B;
                angleRotated = -angleRotated;
                rectangle = rectangle.GetRotated(angleRotated);
                toolDirection = new Vect2d(toolAxis.X, toolAxis.Z);
                toolDirection = toolDirection.GetNormalized();

                double radiusLength = rectangle.GetLongestRadiusLength();

                point = new Vect2d(toolPosition.X, toolPosition.Z + radiusLength);
                RectangleSide toolLine = new RectangleSide() { EndPoint1 = point, EndPoint2 = point + (-2 * radiusLength * toolDirection) };
                Vect2d? intersectionPoint = rectangle.GetClosestIntersectionPoint(toolLine, toolLine.EndPoint1);
                double zHint = 0;
                if (intersectionPoint != null)
                {
                    zHint = intersectionPoint.Value.Y;
                }
                return new Position(toolPosition.X, toolPosition.Y, zHint, toolPosition.A, toolPosition.B, toolPosition.C, 0.0, 0, 0);
            }
        }

        /// <summary>
        /// Represents the vector in 2d
        /// </summary>
        private struct Vect2d
        {
            /// <summary>
            /// The x coordinate
            /// </summary>
            public double X { get; set; }
            /// <summary>
            /// The y coordinate
            /// </summary>
            public double Y { get; set; }

            /// <summary>
            /// Instantiate a vector with the parameters
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            public Vect2d(double x, double y)
            {
                X = x;
                Y = y;
            }
            /// <summary>
            /// Rotates the point about the origin
            /// </summary>
            /// <param name="angle">The angle in degrees</param>
            /// <returns>The point rotated about the origin</returns>
            public Vect2d RotatePointAboutOrigin(double angle)
            {
                // The angle is in degrees, and a positive angle turns counter-clockwise.
                double cos = Math.Cos(angle * Math.PI / 180), sin = Math.Sin(angle * Math.PI / 180);
                return new Vect2d()
                {
                    X = X * cos - Y * sin,
                    Y = X * sin + Y * cos
                };
            }

            /// <summary>
            /// Gets the length of the vector
            /// </summary>
            /// <returns></returns>
            public double GetLength()
            {
                return Math.Sqrt(X * X + Y * Y);
            }

            /// <summary>
            /// Performs the 2D cross product operation with the other vector
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public double Cross2d(Vect2d other)
            {
                // The sign tells which side of this vector the other lies on, and zero means they
                // are parallel.
                return (X * other.Y - Y * other.X);
            }

            /// <summary>
            /// Returns the vector with a magnitude of 1
            /// </summary>
            /// <returns></returns>
            public Vect2d GetNormalized()
            {
                double mag = GetLength();
                // Lengths within the library's precision of zero give the zero vector, so the
                // division below never runs on zero.
                if (mag.IsEqual(0, PRECISION))
                {
                    return new Vect2d();
                }

                return new Vect2d(X / mag, Y / mag);
            }

            /// <summary>
            /// Adds the two vectors together
            /// </summary>
            /// <param name="a"></param>
            /// <param name="b"></param>
            /// <returns></returns>
            public static Vect2d operator +(Vect2d a, Vect2d b)
            {
                return new Vect2d(a.X + b.X, a.Y + b.Y);
            }

            /// <summary>
            /// Subtracts the b vector from the a vector
            /// </summary>
            /// <param name="a"></param>
            /// <param name="b"></param>
            /// <returns></returns>
            public static Vect2d operator -(Vect2d a, Vect2d b)
            {
                return new Vect2d(a.X - b.X, a.Y - b.Y);
            }

            /// <summary>
            /// Gets the vector that is scaled by the parameter
            /// </summary>
            /// <param name="scale"></param>
            /// <param name="vec"></param>
            /// <returns></returns>
            public static Vect2d operator *(double scale, Vect2d vec)
            {
                return new Vect2d(scale * vec.X, scale * vec.Y);
            }
        }

        /// <summary>
        /// Represents a line segment
        /// </summary>
        private struct RectangleSide
        {
            /// <summary>
            /// The first of the two end points of the line segment
            /// </summary>
            public Vect2d EndPoint1 { get; set; }

            /// <summary>
            /// The second of the two end points of the line segment
            /// </summary>
            public Vect2d EndPoint2 { get; set; }

            /// <summary>
            /// Rotates the side about the origin
            /// </summary>
            /// <param name="angle">The angle in degrees</param>
            /// <returns>The rotated side</returns>
            public RectangleSide RotateSide(double angle)
            {
                return new RectangleSide()
                {
                    EndPoint1 = this.EndPoint1.RotatePointAboutOrigin(angle),
                    EndPoint2 = this.EndPoint2.RotatePointAboutOrigin(angle)
                };
            }

            /// <summary>
            /// Gets the type of intersection from the other
            /// </summary>
            /// <param name="other">The other side that is being tested</param>
            /// <param name="intersection">Parameter that gets set to the intersection of the two lines</param>
            /// <returns>The type of intersection of the line segment</returns>
            public IntersectionType Intersects(RectangleSide other, out Vect2d intersection)
            {
                // Segment-to-segment test written as p + t·r = q + u·s, where this side is p..p+r
                // and the other is q..q+s.
                Vect2d r = (this.EndPoint2 - this.EndPoint1);
                Vect2d s = (other.EndPoint2 - other.EndPoint1);
                Vect2d q_p = (other.EndPoint1 - this.EndPoint1);

                intersection = new Vect2d();

                double r_s = r.Cross2d(s);
                double q_p_s = q_p.Cross2d(s);
                double q_p_r = q_p.Cross2d(r);

                // A zero cross of r and s means the directions are parallel, so t and u would be a
                // division by zero.
                if (r_s.IsEqual(0, PRECISION))
                {
                    //Lines are either collinear or parallel and do not intersect
                    if (q_p_s.IsEqual(0, PRECISION))
                    {
                        return IntersectionType.Collinear;
                    }
                    return IntersectionType.None;
                }

                double t = q_p_r / r_s, u = q_p_s / r_s;
                // Both parameters must fall in [0, 1], which puts the crossing on both segments
                // and counts the endpoints as hits.
                if (t >= 0.0 && t <= 1.0 && u >= 0.0 && u <= 1.0)
                {
                    intersection = this.EndPoint1 + t * r;
                    return IntersectionType.Intersects;
                }
                else
                {
                    return IntersectionType.None;
                }
            }
        }

        /// <summary>
        /// Represents a rectangle
        /// </summary>
        private class Rectangle
        {
            /// <summary>
            /// The center point of the rectangle
            /// </summary>
            public Vect2d Center { get; set; }
            /// <summary>
            /// The first of the four side of the rectangle
            /// </summary>
            public RectangleSide Side1 { get; set; }
            /// <summary>
            /// The second of the four side of the rectangle
            /// </summary>
            public RectangleSide Side2 { get; set; }
            /// <summary>
            /// The third of the four side of the rectangle
            /// </summary>
            public RectangleSide Side3 { get; set; }
            /// <summary>
            /// The fourth of the four side of the rectangle
            /// </summary>
            public RectangleSide Side4 { get; set; }

            /// <summary>
            /// Rotates the rectangle about the origin
            /// </summary>
            /// <param name="angle">The angle in degrees</param>
            /// <returns>The rotated rectangle</returns>
            public Rectangle GetRotated(double angle)
            {
                // Only the sides rotate, and Center is copied unchanged. That holds only while the
                // centre stays at the origin.
                return new Rectangle()
                {
                    Center = this.Center,
                    Side1 = this.Side1.RotateSide(angle),
                    Side2 = this.Side2.RotateSide(angle),
                    Side3 = this.Side3.RotateSide(angle),
                    Side4 = this.Side4.RotateSide(angle)
                };
            }

            /// <summary>
            /// Gets the length of the longest radius
            /// </summary>
            /// <returns></returns>
            public double GetLongestRadiusLength()
            {
                // This is the distance from the origin to one corner, so it is half the diagonal
                // only while the rectangle is centred on the origin.
                return this.Side1.EndPoint1.GetLength();

            }

            /// <summary>
            /// This keeps the running nearest hit. A collinear side counts as hit at its endpoint
            /// nearest refPoint, even if that endpoint lies outside the tool segment.
            /// </summary>
            private IntersectionType UpdateIntersection(RectangleSide toolLine, RectangleSide rectangleSide, Vect2d refPoint, ref double closestDist, ref Vect2d intersection)
            {
                Vect2d point;
                IntersectionType type = rectangleSide.Intersects(toolLine, out point);
                if (type == IntersectionType.None)
                {
                    return IntersectionType.None;
                }
                if (type == IntersectionType.Collinear)
                {
                    double dist1 = (refPoint - rectangleSide.EndPoint1).GetLength(), dist2 = (refPoint - rectangleSide.EndPoint2).GetLength();
                    if (dist1 < dist2)
                    {
                        point = rectangleSide.EndPoint1;
                    }
                    else
                    {
                        point = rectangleSide.EndPoint2;
                    }
                }
                double dist = (point - refPoint).GetLength();
                // The strict comparison keeps the earlier side when two hits are equally far, such
                // as at a shared corner.
                if (dist < closestDist)
                {
                    closestDist = dist;
                    intersection.X = point.X;
                    intersection.Y = point.Y;
                }
                return IntersectionType.Intersects;
            }

            /// <summary>
            /// Gets the closest intersection point from the given side and the the reference point
            /// </summary>
            /// <param name="toolLine">A line representing the tool</param>
            /// <param name="refPoint">The reference point</param>
            /// <returns>The closest intersection point from the given side and the given reference point</returns>
            public Vect2d? GetClosestIntersectionPoint(RectangleSide toolLine, Vect2d refPoint)
            {
                // Starting at Double.MaxValue makes sure any real hit replaces the default.
                double closestDist = Double.MaxValue;
                Vect2d intersection = new Vect2d();

                bool intercept1 = this.UpdateIntersection(toolLine, this.Side1, refPoint, ref closestDist, ref intersection) == IntersectionType.Intersects;
                bool intercept2 = this.UpdateIntersection(toolLine, this.Side2, refPoint, ref closestDist, ref intersection) == IntersectionType.Intersects;
                bool intercept3 = this.UpdateIntersection(toolLine, this.Side3, refPoint, ref closestDist, ref intersection) == IntersectionType.Intersects;
                bool intercept4 = this.UpdateIntersection(toolLine, this.Side4, refPoint, ref closestDist, ref intersection) == IntersectionType.Intersects;

                // The result is null only when no side is touched.
                if (intercept1 || intercept2 || intercept3 || intercept4)
                {
                    return intersection;
                }
                return null;
            }

            /// <summary>
            /// Creates a rectangle from the given parameters
            /// </summary>
            /// <param name="center">The center of the rectangle</param>
            /// <param name="width">The width of the rectangle</param>
            /// <param name="height">The height of the rectangle</param>
            /// <returns>A rectangle with the given parameters</returns>
            public static Rectangle CreateFromWidthAndHeight(Vect2d center, double width, double height)
            {
                Rectangle result = new Rectangle() { Center = center };
                double halfWidth = width / 2, halfHeight = height / 2;
                // Sides go clockwise from the top-left corner: top, right, bottom, left. Each side
                // ends where the next one starts.
                result.Side1 = new RectangleSide()
                {
                    EndPoint1 = new Vect2d(center.X - halfWidth, center.Y + halfHeight),
                    EndPoint2 = new Vect2d(center.X + halfWidth, center.Y + halfHeight),
                };

                result.Side2 = new RectangleSide()
                {
                    EndPoint1 = new Vect2d(center.X + halfWidth, center.Y + halfHeight),
                    EndPoint2 = new Vect2d(center.X + halfWidth, center.Y - halfHeight),
                };

                result.Side3 = new RectangleSide()
                {
                    EndPoint1 = new Vect2d(center.X + halfWidth, center.Y - halfHeight),
                    EndPoint2 = new Vect2d(center.X - halfWidth, center.Y - halfHeight)

                };

                result.Side4 = new RectangleSide()
                {
                    EndPoint1 = new Vect2d(center.X - halfWidth, center.Y - halfHeight),
                    EndPoint2 = new Vect2d(center.X - halfWidth, center.Y + halfHeight),
                };

                return result;
            }
        }

        /// <summary>
        /// Collinear is kept apart from None so that overlapping segments can still give a contact
        /// point.
        /// </summary>
        private enum IntersectionType
        {
            None,
            Intersects,
            Collinear
        }
    }
}
