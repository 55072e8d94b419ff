using System;

namespace Solsarel.Cnc.Cam {
	/// <summary>
	/// A mutable 3D vector used for tool path points, surface normals and machine axes. The unit
	/// vectors are single shared instances, so a caller can tell them apart by reference.
	/// </summary>
	public class Vector3 {
		public static readonly Vector3 UnitX = new Vector3( 1, 0, 0 );
		public static readonly Vector3 UnitY = new Vector3( 0, 1, 0 );
		public static readonly Vector3 UnitZ = new Vector3( 0, 0, 1 );

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public Vector3() { }

		public Vector3( double x, double y, double z ) {
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3( Vector3 other ) : this( other.X, other.Y, other.Z ) { }

		public double Magnitude => Math.Sqrt( X * X + Y * Y + Z * Z );

		/// <summary>
		/// A component at or below the post-processor's sentinel (or NaN) marks a position that was
		/// never assigned.
		/// </summary>
		public bool IsValid() {
			return X > PostProcessor.PostConstants.INVALIDPOS && Y > PostProcessor.PostConstants.INVALIDPOS && Z > PostProcessor.PostConstants.INVALIDPOS;
		}

		public Vector3 GetNormalized() {
			double length = Magnitude;
			return length > 0 ? new Vector3( X / length, Y / length, Z / length ) : new Vector3( this );
		}

		public double Dot( Vector3 other ) => X * other.X + Y * other.Y + Z * other.Z;

		public Vector3 Cross( Vector3 other ) {
			return new Vector3( Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X );
		}

		public Vector3 Scale( double factor ) => new Vector3( X * factor, Y * factor, Z * factor );

		/// <summary>
		/// Signed distance of the point from the plane through planePoint with the given normal,
		/// positive on the side the normal points to.
		/// </summary>
		public static double PointToPlaneDistance( Vector3 point, Vector3 planeNormal, Vector3 planePoint ) {
			return ( point - planePoint ).Dot( planeNormal.GetNormalized() );
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) => new Vector3( a.X + b.X, a.Y + b.Y, a.Z + b.Z );

		public static Vector3 operator -( Vector3 a, Vector3 b ) => new Vector3( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
	}
}
