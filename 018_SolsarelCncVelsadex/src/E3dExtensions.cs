/*
 * Extension methods bridge the CNC interpreter's types and the graphics library's geometry. They
 * convert positions to and from Point3D, map interpreter planes to library planes, compare points
 * coordinate by coordinate, and build render positions through NcRenderPositionTransform.
 */
using System;
using System.Runtime;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Core.Numeric;
using devDept;
using devDept.Velsadex;
using devDept.Velsadex.Control;
using devDept.Velsadex.Entities;
using devDept.Graphics;
using devDept.Geometry;
using devDept.Velsadex.Translators;
using Solsarel.Core;



namespace Solsarel.Cnc.Velsadex
{
	/// <summary>
	/// E3d要素に関する機能の拡張クラス。
	/// </summary>
	public static class E3dExtensions
	{

		public static Point3D GetPoint3d(this Position pos)
		{
			// Only X, Y and Z are copied; any other components of the Position are dropped.
			return new Point3D(pos.X, pos.Y, pos.Z);
		}

		public static Position GetPosition(this Point3D point)
		{
			// The remaining six constructor arguments are zero, so a round trip through GetPoint3d
			// keeps only X, Y and Z.
			return new Position(point.X, point.Y, point.Z, 0d, 0d, 0d, 0d, 0d, 0d);
		}

		/// <summary>
		/// 指定された <see cref="NcInterpPlane"/> から、velsadexで使用している <see cref="devDept.Geometry.Plane"/> を取得する。
		/// </summary>
		/// <param name="plane">変換する <see cref="NcInterpPlane"/>。</param>
		/// <returns>指定された <see cref="NcInterpPlane"/> に対応する <see cref="devDept.Geometry.Plane"/>。</returns>
		public static Plane GetEyePlane(this NcInterpPlane plane)
		{
			// Each rotary variant maps to the same plane as its plain one, for example ZXRotary
			// gives Plane.XZ; any other value throws NotImplementedException.
			switch (plane)
			{
				case NcInterpPlane.XY:
				case NcInterpPlane.XYRotary:
					return Plane.XY;
				case NcInterpPlane.ZX:
				case NcInterpPlane.ZXRotary:
					return Plane.XZ;
				case NcInterpPlane.YZ:
				case NcInterpPlane.YZRotary:
					return Plane.YZ;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// velsadexの Point3D で使用している EPSILON は double.Epsilon なので、座標の値が小さいケースで同一性を判定する際に影響が大きくなってしまうため、判定基準の調整用に値を大きくする。
		/// </summary>
		public static readonly double SCALED_EPSILON = Math.Pow(10, 8);

		/// <summary>
		/// velsadex の座標上の同一性
		/// </summary>
		public static bool ValueEquals(this Point3D point, Point3D other)
		{
			// A null other is never equal, and the same reference is equal without comparing
			// coordinates.
			if (other == null) return false;
			if (ReferenceEquals(point, other)) return true;
			return point.X.IsEqual(other.X, SCALED_EPSILON) &&
				   point.Y.IsEqual(other.Y, SCALED_EPSILON) &&
				   point.Z.IsEqual(other.Z, SCALED_EPSILON);
		}


		/// <summary>
		/// 指定されたポジションが旋回半径を持っている場合 C のオフセット値を考慮して位置を補正する。
		/// </summary>
		public static Position GetRotatedRenderPoint(this Position p, bool rotaryInverted)
		{
			// Only rotaryInverted comes from the caller; the remaining three arguments are always
			// true, null and 1.0.
			return NcRenderPositionTransform.Transform(
				p, 
				rotaryInverted, 
				true, 
				null,
				1.0);
		}

	}
}
