/*
 * Represents a 3x3 matrix of doubles stored row-major in a flat nine-element array. The indexer
 * maps (row, col) to row*3+col, and the row and column setters, both products and the identity
 * factory all rely on that layout.
 */
namespace Solsarel.Cnc.Cam {
	public class Matrix3 {
		private double[] elements_ = new double[ 9 ];

		public double this[ int row, int col ] {
			get { return elements_[ row * 3 + col ]; }
			set { elements_[ row * 3 + col ] = value; }
		}

		/// <summary>
		/// Writes the vector down one column at slots col, col+3 and col+6; for example, col 1
		/// fills slots 1, 4 and 7.
		/// </summary>
		public void AssignColumn( int col, Vector3 vec ) {
			elements_[ col + 0 ] = vec.X;
			elements_[ 3 + col + 0 ] = vec.Y;
			elements_[ 6 + col + 0 ] = vec.Z;
		}

		public void AssignRow( int row, Vector3 vec ) {
			int offset = row * 3;
			elements_[ offset + 0 ] = vec.X;
			elements_[ offset + 1 ] = vec.Y;
			elements_[ offset + 2 ] = vec.Z;
		}

		public static Matrix3 operator *( Matrix3 m1, Matrix3 m2 ) {
			Matrix3 result = new Matrix3();
			for( int i = 0; i < 3; ++i ) {
				for( int j = 0; j < 3; j++ ) {
					for( int k = 0; k < 3; k++ ) {
						// The sums accumulate from zero because a new Matrix3 starts with all nine
						// elements at 0.
						result[ i, j ] += m1[ i, k ] * m2[ k, j ];
					}
				}
			}
			return result;
		}

		public static Vector3 operator *( Matrix3 m, Vector3 v ) {
			return new Vector3 {
				X = m[ 0, 0 ] * v.X + m[ 0, 1 ] * v.Y + m[ 0, 2 ] * v.Z,
				Y = m[ 1, 0 ] * v.X + m[ 1, 1 ] * v.Y + m[ 1, 2 ] * v.Z,
				Z = m[ 2, 0 ] * v.X + m[ 2, 1 ] * v.Y + m[ 2, 2 ] * v.Z
			};
		}

		/// <summary>
		/// Builds a new instance on every access, so a caller can change the result without
		/// affecting other callers.
		/// </summary>
		public static Matrix3 Identity => new Matrix3 {
			[ 0, 0 ] = 1,
			[ 1, 1 ] = 1,
			[ 2, 2 ] = 1
		};
	}
}
