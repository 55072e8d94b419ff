/*
 * Stores a nine-axis position in one array, which both the named properties and the indexer read
 * and write, so X and this[0] are the same slot. UpdateFromPb merges a controller message into it
 * axis by axis and reports whether anything moved. GetPbPosition builds a message from all nine
 * values.
 */
using System;
using Pb = Bellefen.ProtocolBuffers;

namespace Bellefen.Core
{
    /// <summary>
    /// A nine-axis position (X Y Z A B C U V W) as the controller reports it; the indexer counts
    /// the axes in that order from 0.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// A new Position starts with all nine slots at 0.
        /// </summary>
        private readonly double[] values_ = new double[9];

        public Position()
        {
        }

        public Position(double x, double y, double z, double a, double b, double c, double u, double v, double w)
        {
            X = x; Y = y; Z = z; A = a; B = b; C = c; U = u; V = v; W = w;
        }

        public double X { get => values_[0]; set => values_[0] = value; }
        public double Y { get => values_[1]; set => values_[1] = value; }
        public double Z { get => values_[2]; set => values_[2] = value; }
        public double A { get => values_[3]; set => values_[3] = value; }
        public double B { get => values_[4]; set => values_[4] = value; }
        public double C { get => values_[5]; set => values_[5] = value; }
        public double U { get => values_[6]; set => values_[6] = value; }
        public double V { get => values_[7]; set => values_[7] = value; }
        public double W { get => values_[8]; set => values_[8] = value; }

        /// <summary>
        /// An index outside 0 to 8 throws IndexOutOfRangeException from the array.
        /// </summary>
        public double this[int index]
        {
            get => values_[index];
            set => values_[index] = value;
        }

        /// <summary>
        /// Takes the axes the message carries and keeps the others; returns whether any changed.
        /// </summary>
        internal bool UpdateFromPb(Pb.Position pb)
        {
            // A null message changes nothing and reports no change.
            if (pb == null)
                return false;
            var changed = false;
            // Each Take runs whatever the earlier results were, so every present axis is stored
            // even after one has already changed.
            changed |= Take(0, pb.ShouldSerializeX(), pb.X);
            changed |= Take(1, pb.ShouldSerializeY(), pb.Y);
            changed |= Take(2, pb.ShouldSerializeZ(), pb.Z);
            changed |= Take(3, pb.ShouldSerializeA(), pb.A);
            changed |= Take(4, pb.ShouldSerializeB(), pb.B);
            changed |= Take(5, pb.ShouldSerializeC(), pb.C);
            changed |= Take(6, pb.ShouldSerializeU(), pb.U);
            changed |= Take(7, pb.ShouldSerializeV(), pb.V);
            changed |= Take(8, pb.ShouldSerializeW(), pb.W);
            return changed;
        }

        internal Pb.Position GetPbPosition()
        {
            // All nine values are assigned, including axes that were never updated and still hold
            // 0.
            return new Pb.Position { X = X, Y = Y, Z = Z, A = A, B = B, C = C, U = U, V = V, W = W };
        }

        private bool Take(int index, bool present, double value)
        {
            // An absent axis, or a value exactly equal to the stored one, is no change; for
            // example, 1.5 against 1.5 returns false. NaN never compares equal, so it counts as a
            // change every time.
            if (!present || values_[index] == value)
                return false;
            values_[index] = value;
            return true;
        }

        /// <summary>
        /// Values are joined in array order, formatted in the current culture, for example "1 0 2.5
        /// 0 0 0 0 0 0".
        /// </summary>
        public override string ToString() => string.Join(" ", values_);
    }
}
