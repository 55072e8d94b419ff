// Stand-in for the devDept library's revolved surface entity (devDept.Velsadex.Entities), the base of
// part 001's SphericalSurface: it wraps a revolved-surface primitive.
using System;
using System.Runtime.Serialization;
using devDept.Geometry.Entities;

namespace devDept.Velsadex.Entities
{
    /// <summary>The kind of entity a surrogate-built or primitive-built entity is.</summary>
    public enum entityNatureType
    {
        RevolvedSurface,
        SphericalSurface
    }

    [Serializable]
    public class RevolvedSurface : Entity
    {
        internal entityNatureType Nature { get; }

        public RevolvedSurface(GRevolvedSurface primitive)
            : this(primitive is GSphericalSurface ? entityNatureType.SphericalSurface : entityNatureType.RevolvedSurface)
        {
            this.primitive = primitive;
        }

        protected RevolvedSurface(RevolvedSurface another)
            : base(another)
        {
            Nature = another.Nature;
        }

        internal RevolvedSurface(entityNatureType nature)
        {
            Nature = nature;
        }

        public RevolvedSurface(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            Nature = (entityNatureType)info.GetInt32(nameof(Nature));
            primitive = info.GetValue(nameof(Primitive), typeof(GRevolvedSurface));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Nature), (int)Nature);
            info.AddValue(nameof(Primitive), primitive, typeof(GRevolvedSurface));
        }

        public GRevolvedSurface Primitive => (GRevolvedSurface)primitive;

        public override object Clone() => new RevolvedSurface(this);
    }
}
