/*
 * Holds one set of servo tuning values for an axis: maximum inertia, velocity and acceleration as
 * doubles, plus integer loop gains, ratios, a torque loop time and torque limits. Each value is
 * wrapped in a TitledProperty with a display title. GetDefaultConfig supplies the reference values
 * that OverlayOnBase uses when it merges this config over a base config property by property.
 * MachineAxisInertiaConfigJsonConverter uses the same defaults for missing JSON properties.
 */
using System;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineAxisInertiaConfigJsonConverter))]
    public class MachineAxisInertiaConfig : IOverlayableConfig
    {
        /// <summary>
        /// These constants give a double range of -10000000000000.0 to 10000000000000.0;
        /// DOUBLE_MAX_VAL is the default MaxInertia.
        /// </summary>
        public const double DOUBLE_MAX_VAL = 10000000000000.0;
        public const double DOUBLE_MIN_VAL = -10000000000000.0;
        /// <summary>
        /// Math.Pow(10, 6) gives 1,000,000 and is computed once, when the type is initialised.
        /// </summary>
        public static readonly double LIMIT_SCALED_VARIANCE = Math.Pow(10, 6);


        public TitledProperty<double> MaxInertia { get; }
        public TitledProperty<double> MaxVelocity { get; }
        public TitledProperty<double> MaxAcceleration { get; }

        public TitledProperty<int> SpeedK { get; }

        public TitledProperty<int> SpeedI { get; }

        public TitledProperty<int> PositionK { get; }

        public TitledProperty<int> Inertia { get; }

        public TitledProperty<int> Friction { get; }

        public TitledProperty<int> FeedForward { get; }

        public TitledProperty<int> FirstTorqueTime { get; }

        public TitledProperty<int> ForwardTorqueLimit { get; }
        public TitledProperty<int> ReverseTorqueLimit { get; }

        /// <summary>
        /// Unlike the homing settings, these properties carry only a title and no INI key.
        /// </summary>
        public MachineAxisInertiaConfig(double maxInertia, double maxVel, double maxAccel,
            int speedK, int speedI, int positionK, int inertia, int friction, int feedForward,
            int firstTorqueTime, int forwardTorqueLimit, int reverseTorqueLimit)
        {
            MaxInertia = new TitledProperty<double>("Max Inertia", maxInertia);
            MaxVelocity = new TitledProperty<double>("Max Velocity", maxVel);
            MaxAcceleration = new TitledProperty<double>("Max Acceleration", maxAccel);

            SpeedK = new TitledProperty<int>("Speed Loop K", speedK);
            SpeedI = new TitledProperty<int>("Speed Loop I", speedI);
            PositionK = new TitledProperty<int>("Position Loop K", positionK);
            Inertia = new TitledProperty<int>("Inertia Ratio", inertia);
            Friction = new TitledProperty<int>("Friction Ratio", friction);
            FeedForward = new TitledProperty<int>("Feed Forward", feedForward);
            FirstTorqueTime = new TitledProperty<int>("First Torque Loop Time", firstTorqueTime);
            ForwardTorqueLimit = new TitledProperty<int>("Forward Torque Limit", forwardTorqueLimit);
            ReverseTorqueLimit = new TitledProperty<int>("Reverse Torque Limit", reverseTorqueLimit);
        }

        /// <summary>
        /// MaxInertia defaults to DOUBLE_MAX_VAL, velocity and acceleration to 0, and each of the
        /// nine integer settings to -1.
        /// </summary>
        public static MachineAxisInertiaConfig GetDefaultConfig()
        {
            var defConfig = new MachineAxisInertiaConfig(DOUBLE_MAX_VAL, 0, 0,
                -1, -1, -1, -1, -1, -1, -1, -1, -1);

            return defConfig;
        }

        /// <summary>
        /// A null base returns this instance. Otherwise the base is cast, which throws
        /// InvalidCastException for any other type. A new config is then built from each property
        /// of this config, the base and the defaults, and the three doubles also receive
        /// MCONF_DOUBLE_SCALED_VAR.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null) return this;
            var defConfig = GetDefaultConfig();

            var configAs = (MachineAxisInertiaConfig) baseConfig;
            var retVal =  new MachineAxisInertiaConfig(
                OverlayHelpers.OverlayOnBase(MaxInertia, configAs.MaxInertia, defConfig.MaxInertia, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaxVelocity, configAs.MaxVelocity, defConfig.MaxVelocity, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaxAcceleration, configAs.MaxAcceleration, defConfig.MaxAcceleration, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(SpeedK, configAs.SpeedK, defConfig.SpeedK),
                OverlayHelpers.OverlayOnBase(SpeedI, configAs.SpeedI, defConfig.SpeedI),
                OverlayHelpers.OverlayOnBase(PositionK, configAs.PositionK, defConfig.PositionK),
                OverlayHelpers.OverlayOnBase(Inertia, configAs.Inertia, defConfig.Inertia),
                OverlayHelpers.OverlayOnBase(Friction, configAs.Friction, defConfig.Friction),
                OverlayHelpers.OverlayOnBase(FeedForward, configAs.FeedForward, defConfig.FeedForward),
                OverlayHelpers.OverlayOnBase(FirstTorqueTime, configAs.FirstTorqueTime, defConfig.FirstTorqueTime),
                OverlayHelpers.OverlayOnBase(ForwardTorqueLimit, configAs.ForwardTorqueLimit, defConfig.ForwardTorqueLimit),
                OverlayHelpers.OverlayOnBase(ReverseTorqueLimit, configAs.ReverseTorqueLimit, defConfig.ReverseTorqueLimit)
            );
            return retVal;
        }
    }
}
