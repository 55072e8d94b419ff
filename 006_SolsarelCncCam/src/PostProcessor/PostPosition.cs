/*
 * Holds a post position as linear XYZ, rotary ABC and the raw path point, with a copy constructor
 * and the subtraction used for move deltas.
 */
namespace Solsarel.Cnc.Cam.PostProcessor
{
    public class PostPosition
    {
        public Vector3 XyzPosition { get; set; }
        public Vector3 AbcPosition { get; set; }
        public Vector3 RawPathPosition { get; set; }

        public PostPosition()
        {
            XyzPosition = new Vector3();
            AbcPosition = new Vector3();
            RawPathPosition = new Vector3();
        }

        /// <summary>
        /// Stores the given vectors as they are, while the copy constructor builds new Vector3
        /// instances from the other position's vectors.
        /// </summary>
        public PostPosition(Vector3 xyz, Vector3 abc, Vector3 raw)
        {
            XyzPosition = xyz;
            AbcPosition = abc;
            RawPathPosition = raw;
        }

        public PostPosition(PostPosition other)
        {
            XyzPosition = new Vector3(other.XyzPosition);
            AbcPosition = new Vector3(other.AbcPosition);
            RawPathPosition = new Vector3(other.RawPathPosition);
        }

        /// <summary>
        /// The raw path point is not checked.
        /// </summary>
        public bool IsValid()
        {
            return XyzPosition.IsValid() && AbcPosition.IsValid();
        }

        public static PostPosition operator-(PostPosition p1, PostPosition p2)
        {
            return new PostPosition(
                (p1.XyzPosition - p2.XyzPosition),
                (p1.AbcPosition - p2.AbcPosition),
                (p1.RawPathPosition - p2.RawPathPosition));
        }
    }
}
