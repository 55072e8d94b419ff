/*
 * Holds one tool-table entry and converts it to and from the EmcToolData message. GetPbTool builds
 * a complete message from this object. UpdateFromPb copies only the fields the incoming message
 * carries. The offset is a Position created in the constructor and updated in place by both
 * directions.
 */
using System;
using Bellefen.ProtocolBuffers;

namespace Bellefen.Core
{
    public class ToolData
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public double Diameter { get; set; }
        public double FrontAngle { get; set; }
        public double BackAngle { get; set; }
        public int Orientation { get; set; }
        public int Pocket { get; set; }
        public string Comment { get; set; }
        public Position Offset { get; set; }

        public ToolData()
        {
            Offset = new Position();
        }

        /// <summary>
        /// Writes the index argument into the message, not the Index property, so the caller
        /// chooses the slot; every other field comes from this object.
        /// </summary>
        internal EmcToolData GetPbTool(int index)
        {
            return new EmcToolData
                {
                    Index = index,
                    Id = Id,
                    Pocket = Pocket,
                    Diameter = Diameter,
                    Backangle = BackAngle,
                    Frontangle = FrontAngle,
                    Orientation = Orientation,
                    Comment = Comment,
                    Offset = Offset.GetPbPosition()
                };
        }

        /// <summary>
        /// Returns true when any optional field is present, even if its value is unchanged, or when
        /// the offset update reports a change. Index is overwritten on every call, without a
        /// presence check.
        /// </summary>
        internal bool UpdateFromPb(EmcToolData pbtd)
        {
            var c = false;

            Index = pbtd.Index;
            if (pbtd.ShouldSerializeId())
            {
                Id = pbtd.Id;
                c = true;
            }
            if (pbtd.ShouldSerializeDiameter())
            {
                Diameter = pbtd.Diameter;
                c = true;
            }
            if (pbtd.ShouldSerializeFrontangle())
            {
                FrontAngle = pbtd.Frontangle;
                c = true;
            }
            if (pbtd.ShouldSerializeBackangle())
            {
                BackAngle = pbtd.Backangle;
                c = true;
            }
            if (pbtd.ShouldSerializeOrientation())
            {
                Orientation = pbtd.Orientation;
                c = true;
            }
            if (pbtd.ShouldSerializePocket())
            {
                Pocket = pbtd.Pocket;
                c = true;
            }
            if (pbtd.ShouldSerializeComment())
            {
                Comment = pbtd.Comment;
                c = true;
            }
            // Computed into o before the OR, so the offset is updated even when c is already true;
            // written inline after c, the short-circuit would skip it.
            var o = Offset.UpdateFromPb(pbtd.Offset);
            return c || o;
        }
    }
}
