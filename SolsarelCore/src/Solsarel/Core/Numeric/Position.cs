using System;

namespace Solsarel.Core.Numeric
{
    /// <summary>
    /// A machine position on the nine axes X, Y, Z (linear), A, B, C (angular) and U, V, W
    /// (linear), in whatever units its owner keeps it.
    /// </summary>
    public class Position : IEquatable<Position>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double U { get; set; }
        public double V { get; set; }
        public double W { get; set; }

        public Position()
        {
        }

        public Position(double x, double y, double z, double a, double b, double c, double u, double v, double w)
        {
            X = x;
            Y = y;
            Z = z;
            A = a;
            B = b;
            C = c;
            U = u;
            V = v;
            W = w;
        }

        /// <summary>A position on XYZ and ABC; U, V and W are zero.</summary>
        public Position(double x, double y, double z, double a, double b, double c)
            : this(x, y, z, a, b, c, 0, 0, 0)
        {
        }

        public Position(Position other)
            : this(other?.X ?? 0, other?.Y ?? 0, other?.Z ?? 0, other?.A ?? 0, other?.B ?? 0, other?.C ?? 0, other?.U ?? 0, other?.V ?? 0, other?.W ?? 0)
        {
        }

        /// <summary>The axes by index in the order X Y Z A B C U V W, from 0.</summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    case 3: return A;
                    case 4: return B;
                    case 5: return C;
                    case 6: return U;
                    case 7: return V;
                    case 8: return W;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
            set
            {
                switch (index)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    case 3: A = value; break;
                    case 4: B = value; break;
                    case 5: C = value; break;
                    case 6: U = value; break;
                    case 7: V = value; break;
                    case 8: W = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        /// <summary>Length of the XYZ part.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>A copy with the linear axes (XYZ, UVW) multiplied by the factor.</summary>
        public Position GetScaledLinear(double linearScale) => GetScaled(linearScale, 1.0);

        /// <summary>A copy with the angular axes (ABC) multiplied by the factor.</summary>
        public Position GetScaledAngular(double angularScale) => GetScaled(1.0, angularScale);

        /// <summary>A copy with linear axes times one factor and angular axes times the other.</summary>
        public Position GetScaled(double linearScale, double angularScale)
        {
            return new Position(X * linearScale, Y * linearScale, Z * linearScale,
                A * angularScale, B * angularScale, C * angularScale,
                U * linearScale, V * linearScale, W * linearScale);
        }

        public static Position operator +(Position a, Position b)
        {
            return new Position(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.A + b.A, a.B + b.B, a.C + b.C, a.U + b.U, a.V + b.V, a.W + b.W);
        }

        public static Position operator -(Position a, Position b)
        {
            return new Position(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.A - b.A, a.B - b.B, a.C - b.C, a.U - b.U, a.V - b.V, a.W - b.W);
        }

        /// <summary>Every axis equal within 1/scaledVariance (see DoubleExtensions.IsEqual).</summary>
        public bool IsEqual(Position other, double scaledVariance)
        {
            return other != null
                && X.IsEqual(other.X, scaledVariance) && Y.IsEqual(other.Y, scaledVariance) && Z.IsEqual(other.Z, scaledVariance)
                && A.IsEqual(other.A, scaledVariance) && B.IsEqual(other.B, scaledVariance) && C.IsEqual(other.C, scaledVariance)
                && U.IsEqual(other.U, scaledVariance) && V.IsEqual(other.V, scaledVariance) && W.IsEqual(other.W, scaledVariance);
        }

        /// <summary>The linear axes (XYZ, UVW) equal within 10^-9; angular axes are not compared.</summary>
        public bool LinearValueEquals(Position other)
        {
            const double variance = 1e9;
            return other != null
                && X.IsEqual(other.X, variance) && Y.IsEqual(other.Y, variance) && Z.IsEqual(other.Z, variance)
                && U.IsEqual(other.U, variance) && V.IsEqual(other.V, variance) && W.IsEqual(other.W, variance);
        }

        /// <summary>Every axis equal within 10^-9.</summary>
        public bool ValueEquals(Position other) => IsEqual(other, 1e9);

        public bool Equals(Position other)
        {
            return other != null
                && X == other.X && Y == other.Y && Z == other.Z
                && A == other.A && B == other.B && C == other.C
                && U == other.U && V == other.V && W == other.W;
        }

        public override bool Equals(object obj) => Equals(obj as Position);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(X); hash.Add(Y); hash.Add(Z);
            hash.Add(A); hash.Add(B); hash.Add(C);
            hash.Add(U); hash.Add(V); hash.Add(W);
            return hash.ToHashCode();
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"X{X} Y{Y} Z{Z} A{A} B{B} C{C} U{U} V{V} W{W}");
        }
    }
}
