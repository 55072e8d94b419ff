/*
 * Holds the machine configuration and merges protobuf config messages into it. UpdateFromPb visits
 * each field in turn and overwrites a property only when the message carries that field, so a
 * partial message keeps every other value from earlier messages. Enum fields pass through the
 * ConfigEnumMaps and UnitEnumMaps mappers, while the axis mask is cast straight to
 * AxisPresenceFlags. The per-axis list is rebuilt only when the axis count arrives. Unlike the
 * status topics it declares no change events; each call just ends by setting Ready.
 */
using System;
using System.Collections.Generic;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;

namespace Bellefen.Core
{
    public class MachineConfigTopic : StatusTopicBase
    {
        public override string Type => "config";

        #region Properties

        public double DefaultAcceleration { get; internal set; }

        /// <summary>
        /// Equals AxisConfigs.Count after any message that carries the axis count, because both are
        /// set in the same block.
        /// </summary>
        public int NumAxes { get; internal set; }

        /// <summary>
        /// AsReadOnly wraps the private list without copying it, so a held reference sees later
        /// rebuilds. Each read creates a new wrapper.
        /// </summary>
        public IReadOnlyList<AxisConfig> AxisConfigs => axisConfigs_.AsReadOnly();

        /// <summary>
        /// A list position equals the axis Index from the message. The list is cleared and refilled
        /// whenever the axis count arrives.
        /// </summary>
        private readonly List<AxisConfig> axisConfigs_ = new List<AxisConfig>();

        /// <summary>
        /// Taken as a raw bit pattern from the message, with no check against NumAxes.
        /// </summary>
        public AxisPresenceFlags AxisMask { get; internal set; }

        public double CycleTime { get; internal set; }

        public int DebugLevel { get; internal set; }

        public KinematicsType KinematicsType { get; internal set; }

        public double MaxAcceleration { get; internal set; }

        public double MaxVelocity { get; internal set; }

        public double MinVelocity { get; internal set; }

        public LinearUnits LinearUnits { get; internal set; }

        public double DefaultVelocity { get; internal set; }

        public PositionOffsetType PositionOffsetType { get; internal set; }

        public PositionFeedbackType PositionFeedbackType { get; internal set; }

        public double MaxFeedOverride { get; internal set; }

        public double MinFeedOverride { get; internal set; }

        public double MaxSpindleOverride { get; internal set; }

        public double MinSpindleOverride { get; internal set; }

        public double DefaultSpindleSpeed { get; internal set; }

        public double DefaultLinearVelocity { get; internal set; }

        public double MaxLinearVelocity { get; internal set; }

        public double MinLinearVelocity { get; internal set; }

        public double DefaultAngularVelocity { get; internal set; }

        public double MaxAngularVelocity { get; internal set; }

        public double MinAngularVelocity { get; internal set; }

        public string Increments { get; internal set; }

        public string Grids { get; internal set; }

        public bool IsLathe { get; internal set; }

        public string Geometry { get; internal set; }

        /// <summary>
        /// Copied unchanged from the message's Arcdivision field.
        /// </summary>
        public uint ArcDivision { get; internal set; }

        public bool NoForceHoming { get; internal set; }

        public string RemotePath { get; internal set; }

        public TimeUnits TimeUnits { get; internal set; }

        /// <summary>
        /// Configuration Name
        /// </summary>
        public string Name { get; internal set; }

        public AngularUnits AngularUnits { get; internal set; }

        #endregion // Properties

        #region internal methods

        /// <summary>
        /// Update the configuration from a protocol buffer message
        /// </summary>
        /// <param name="c"></param>
        internal void UpdateFromPb(EmcStatusConfig c)
        {
            // Every block below follows the same rule. An absent field leaves the property at its
            // previous value, which is the type's default until a message supplies one.
            if (c.ShouldSerializeDefaultAcceleration())
            {
                DefaultAcceleration = c.DefaultAcceleration;
            }
            // Per-axis entries are read only inside this block, so Axis entries in a message
            // without the axis count are ignored.
            if (c.ShouldSerializeAxes())
            {
                NumAxes = c.Axes;
                // Clearing and refilling drops all earlier per-axis data. Each axis starts from a
                // new AxisConfig, and axes with no entry in this message stay at those defaults.
                axisConfigs_.Clear();
                for (int i = 0; i < NumAxes; i++)
                {
                    axisConfigs_.Add(new AxisConfig());
                }

                foreach (EmcStatusConfigAxis axisConfig in c.Axis)
                {
                    // Entries whose Index is not below the count are dropped. With Axes 3 and
                    // entries at 0, 1 and 4, slots 0 and 1 are updated, slot 2 keeps its default
                    // and index 4 is ignored.
                    if (axisConfig.Index < axisConfigs_.Count)
                    {
                        axisConfigs_[axisConfig.Index].UpdateFromPb(axisConfig);
                    }
                }
            }
            if (c.ShouldSerializeAxisMask())
            {
                // A plain cast, so any bits the message sets are kept even if AxisPresenceFlags
                // names no member for them.
                AxisMask = (AxisPresenceFlags)c.AxisMask;
            }
            if (c.ShouldSerializeCycleTime())
            {
                CycleTime = c.CycleTime;
            }
            if (c.ShouldSerializeDebug())
            {
                DebugLevel = c.Debug;
            }
            if (c.ShouldSerializeKinematicsType())
            {
                // The ConfigEnumMaps overload is chosen by the protobuf enum type. The same holds
                // for the position offset and feedback mappings below.
                KinematicsType = ConfigEnumMaps.MapFromPbEnum(c.KinematicsType);
            }
            if (c.ShouldSerializeMaxAcceleration())
            {
                MaxAcceleration = c.MaxAcceleration;
            }
            if (c.ShouldSerializeMaxVelocity())
            {
                MaxVelocity = c.MaxVelocity;
            }
            if (c.ShouldSerializeMinVelocity())
            {
                MinVelocity = c.MinVelocity;
            }
            if (c.ShouldSerializeLinearUnits())
            {
                // Uses the same UnitEnumMaps mapper that InterpStatusTopic uses for program units,
                // so both topics compare LinearUnits values in local terms.
                LinearUnits = UnitEnumMaps.MapFromPbEnum(c.LinearUnits);
            }
            if (c.ShouldSerializeDefaultVelocity())
            {
                DefaultVelocity = c.DefaultVelocity;
            }
            if (c.ShouldSerializePositionOffset())
            {
                PositionOffsetType = ConfigEnumMaps.MapFromPbEnum(c.PositionOffset);
            }
            if (c.ShouldSerializePositionFeedback())
            {
                PositionFeedbackType = ConfigEnumMaps.MapFromPbEnum(c.PositionFeedback);
            }
            if (c.ShouldSerializeMaxFeedOverride())
            {
                MaxFeedOverride = c.MaxFeedOverride;
            }
            if (c.ShouldSerializeMinFeedOverride())
            {
                MinFeedOverride = c.MinFeedOverride;
            }
            if (c.ShouldSerializeMaxSpindleOverride())
            {
                MaxSpindleOverride = c.MaxSpindleOverride;
            }
            if (c.ShouldSerializeMinSpindleOverride())
            {
                MinSpindleOverride = c.MinSpindleOverride;
            }
            if (c.ShouldSerializeDefaultSpindleSpeed())
            {
                DefaultSpindleSpeed = c.DefaultSpindleSpeed;
            }
            if (c.ShouldSerializeDefaultLinearVelocity())
            {
                DefaultLinearVelocity = c.DefaultLinearVelocity;
            }
            if (c.ShouldSerializeMaxLinearVelocity())
            {
                MaxLinearVelocity = c.MaxLinearVelocity;
            }
            if (c.ShouldSerializeMinLinearVelocity())
            {
                MinLinearVelocity = c.MinLinearVelocity;
            }
            if (c.ShouldSerializeDefaultAngularVelocity())
            {
                DefaultAngularVelocity = c.DefaultAngularVelocity;
            }
            if (c.ShouldSerializeMaxAngularVelocity())
            {
                MaxAngularVelocity = c.MaxAngularVelocity;
            }
            if (c.ShouldSerializeMinAngularVelocity())
            {
                MinAngularVelocity = c.MinAngularVelocity;
            }
            if (c.ShouldSerializeIncrements())
            {
                Increments = c.Increments;
            }
            if (c.ShouldSerializeGrids())
            {
                Grids = c.Grids;
            }
            // The message field is Lathe. It is stored under the property name IsLathe.
            if (c.ShouldSerializeLathe())
            {
                IsLathe = c.Lathe;
            }
            if (c.ShouldSerializeGeometry())
            {
                Geometry = c.Geometry;
            }
            if (c.ShouldSerializeArcdivision())
            {
                ArcDivision = c.Arcdivision;
            }
            if (c.ShouldSerializeNoForceHoming())
            {
                NoForceHoming = c.NoForceHoming;
            }
            if (c.ShouldSerializeRemotePath())
            {
                RemotePath = c.RemotePath;
            }
            // Time and angular units go through UnitEnumMaps overloads for their own protobuf enum
            // types.
            if (c.ShouldSerializeTimeUnits())
            {
                TimeUnits = UnitEnumMaps.MapFromPbEnum(c.TimeUnits);
            }
            if (c.ShouldSerializeName())
            {
                Name = c.Name;
            }
            if (c.ShouldSerializeAngularUnits())
            {
                AngularUnits = UnitEnumMaps.MapFromPbEnum(c.AngularUnits);
            }

            // Set on every call, even when the message carried no fields. No event is raised here.
            Ready = true;
        }
        #endregion // internal methods
    }
}
