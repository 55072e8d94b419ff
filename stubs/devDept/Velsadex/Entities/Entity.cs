// Stand-in for the devDept library's entity base (devDept.Velsadex.Entities.Entity): the attributes
// the views set, a bounding box computed from the entity's own geometry, and transformation for the
// entities whose geometry the stand-in keeps. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using devDept.Geometry;
using devDept.Serialization;

namespace devDept.Velsadex.Entities
{
    [Serializable]
    public abstract class Entity : ICloneable, IDisposable, ISerializable
    {
        /// <summary>The geometric primitive the entity wraps (surfaces, curves); null for plain entities.</summary>
        protected internal object primitive;

        public Color Color { get; set; } = Color.Black;
        public colorMethodType ColorMethod { get; set; } = colorMethodType.byLayer;
        public string LayerName { get; set; }
        public string MaterialName { get; set; }
        public float LineWeight { get; set; } = 1.0f;
        public colorMethodType LineWeightMethod { get; set; } = colorMethodType.byLayer;
        public bool Selectable { get; set; } = true;
        public bool Selected { get; set; }
        public regenType RegenMode { get; set; } = regenType.RegenAndCompile;
        public object EntityData { get; set; }
        public Point3D BoxMin { get; private set; }
        public Point3D BoxMax { get; private set; }

        protected Entity() { }

        protected Entity(Entity another)
        {
            primitive = another.primitive;
            Color = another.Color;
            ColorMethod = another.ColorMethod;
            LayerName = another.LayerName;
            MaterialName = another.MaterialName;
            LineWeight = another.LineWeight;
            LineWeightMethod = another.LineWeightMethod;
            Selectable = another.Selectable;
            EntityData = another.EntityData;
        }

        protected Entity(SerializationInfo info, StreamingContext context)
        {
            Color = Color.FromArgb(info.GetInt32(nameof(Color)));
            ColorMethod = (colorMethodType)info.GetInt32(nameof(ColorMethod));
            LayerName = info.GetString(nameof(LayerName));
            MaterialName = info.GetString(nameof(MaterialName));
            LineWeight = info.GetSingle(nameof(LineWeight));
            LineWeightMethod = (colorMethodType)info.GetInt32(nameof(LineWeightMethod));
            Selectable = info.GetBoolean(nameof(Selectable));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Color), Color.ToArgb());
            info.AddValue(nameof(ColorMethod), (int)ColorMethod);
            info.AddValue(nameof(LayerName), LayerName);
            info.AddValue(nameof(MaterialName), MaterialName);
            info.AddValue(nameof(LineWeight), LineWeight);
            info.AddValue(nameof(LineWeightMethod), (int)LineWeightMethod);
            info.AddValue(nameof(Selectable), Selectable);
        }

        /// <summary>A shallow copy of the entity.</summary>
        public virtual object Clone() => MemberwiseClone();

        public virtual EntitySurrogate ConvertToSurrogate()
        {
            throw new NotSupportedException($"The stand-in stores no surrogate for {GetType().Name}.");
        }

        /// <summary>The points that bound the entity, in its own coordinates.</summary>
        internal virtual IEnumerable<Point3D> GetVertices() => Array.Empty<Point3D>();

        /// <summary>The bounding points with the traversal's transformation applied.</summary>
        internal virtual IEnumerable<Point3D> GetWorldVertices(TraversalParams data)
        {
            Transformation transformation = data?.Transformation;
            foreach (Point3D vertex in GetVertices())
                yield return transformation == null ? vertex : transformation * vertex;
        }

        /// <summary>
        /// Recomputes BoxMin and BoxMax; both stay null for an entity without geometry.
        /// </summary>
        public virtual void UpdateBoundingBox(TraversalParams data)
        {
            BoundingBox.Of(GetWorldVertices(data), out Point3D min, out Point3D max);
            BoxMin = min;
            BoxMax = max;
        }

        public virtual void TransformBy(Transformation transformation)
        {
            throw new NotSupportedException($"The stand-in keeps no geometry to transform for {GetType().Name}.");
        }

        /// <summary>Scales the entity about the origin.</summary>
        public void Scale(double factor) => TransformBy(new Transformation(factor));

        /// <summary>
        /// Releases the entity's graphics data. The stand-in builds none, so there is nothing to free.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
