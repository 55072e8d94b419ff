/*
 * Wraps a spherical geometry primitive as a revolved-surface entity and exposes it typed as
 * GSphericalSurface, along with its radius. Clone copies through the protected copy constructor.
 * ConvertToSurrogate builds a SphericalSurfaceSurrogate, and the surrogate constructor rebuilds
 * the primitive from that surrogate.
 */
using devDept.Serialization;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Geometry = devDept.Geometry;

namespace devDept.Velsadex.Entities {
	/// <summary>
	/// Sphere
	/// </summary>
	[Serializable()]
	public class SphericalSurface : RevolvedSurface {
		public SphericalSurface(Geometry.Entities.GSphericalSurface primitive)
			: base(primitive) { }

		protected SphericalSurface(SphericalSurface another)
			: base(another) { }
		
		internal SphericalSurface(entityNatureType a)
			: base(a) { }

		/// <summary>
		/// Special constructor used when deserializing entities.
		/// </summary>
		protected internal SphericalSurface(SphericalSurfaceSurrogate surrogate)
			: this(entityNatureType.SphericalSurface) {
			// A surrogate with Version below 10 (for example 9) rebuilds the primitive from its
			// stored generatrix, radius, seam plane, knots and control points; from version 10 on,
			// the surrogate's own Primitive is taken as is.
			primitive = surrogate.Version < 10 ? new Geometry.Entities.GSphericalSurface(surrogate.p, surrogate.U, surrogate.DegreeV, surrogate.KnotVectorV, devDept.Serialization.Extensions.ToArray(surrogate.ControlPoints) as Geometry.Point4D[,], (Geometry.Entities.IGCurve)(object)surrogate.Generatrix.primitive, surrogate.Radius, surrogate.SeamPlane) : surrogate.Primitive;
		}

		/// <summary>
		/// Special constructor used when deserializing entities.
		/// </summary>
		public SphericalSurface(SerializationInfo info, StreamingContext ctxt)
			: base(info, ctxt) { }

		public new Geometry.Entities.GSphericalSurface Primitive {
			// An explicit cast, so a stored primitive of any other type throws
			// InvalidCastException here.
			get { return (Geometry.Entities.GSphericalSurface)(object)this.primitive; }
		}

		public override object Clone() {
			return new SphericalSurface(this);
		}

		public double Radius {
			// Goes through Primitive, so it relies on the same cast.
			get => Primitive.Radius;
		}

		public override EntitySurrogate ConvertToSurrogate() {
			return new SphericalSurfaceSurrogate(this);
		}
	}
}
