/*
 * Holds persisted jog settings for one axis as change-notifying properties with defaults: an axis
 * index, key codes for positive and negative jogging, three feed levels and a required-homed-axes
 * mask. The first three carry DefaultValue attributes that name the same constants used to
 * initialise their fields.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Pose;
using ReactiveUI;
using System.ComponentModel;

namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// Adds jog setting serialization support to the <see cref="AxisJogController"/>
    /// </summary>
    public class AxisJogSetting : SettingsObject
    {
        /// <summary>
        /// -1 is the default index, so a setting that has not been set cannot collide with axis 0.
        /// </summary>
        private const int DEFAULT_AXIS_INDEX = -1;
        [DefaultValue(DEFAULT_AXIS_INDEX)]
        public int AxisIndex
        {
            get => axisIndex_;
            set => this.RaiseAndSetIfChanged(ref axisIndex_, value);
        }
        private int axisIndex_ = DEFAULT_AXIS_INDEX;

        /// <summary>
        /// Key codes default to 0, the same value CommandKeyEntry treats as no key.
        /// </summary>
        private const int DEFAULT_POS_ACTION_KEY = 0;
        [DefaultValue(DEFAULT_POS_ACTION_KEY)]
        public int PositiveActionKeyCode
        {
            get => posActionKeyCode_;
            set => this.RaiseAndSetIfChanged(ref posActionKeyCode_, value);
        }
        private int posActionKeyCode_ = DEFAULT_POS_ACTION_KEY;

        private const int DEFAULT_NEG_ACTION_KEY = 0;
        [DefaultValue(DEFAULT_NEG_ACTION_KEY)]
        public int NegativeActionKeyCode
        {
            get => negActionKeyCode_;
            set => this.RaiseAndSetIfChanged(ref negActionKeyCode_, value);
        }
        private int negActionKeyCode_ = DEFAULT_NEG_ACTION_KEY;

        /// <summary>
        /// The three feed levels default to 0.05, 0.5 and 1.0, stored as the numbers given.
        /// </summary>
        private const double DEFAULT_LOW_JOG_FEED_PER = 0.05;
        public double LowJogFeedPercentage
        {
            get => lowJogFeedPercentage_;
            set => this.RaiseAndSetIfChanged(ref lowJogFeedPercentage_, value);
        }
        private double lowJogFeedPercentage_ = DEFAULT_LOW_JOG_FEED_PER;

        private const double DEFAULT_MEDIUM_JOG_FEED_PER = 0.5;
        public double MediumJogFeedPercentage
        {
            get => mediumJogFeedPercentage_;
            set => this.RaiseAndSetIfChanged(ref mediumJogFeedPercentage_, value);
        }
        private double mediumJogFeedPercentage_ = DEFAULT_MEDIUM_JOG_FEED_PER;

        private const double DEFAULT_HIGH_JOG_FEED_PER = 1.0;
        public double HighJogFeedPercentage
        {
            get => highJogFeedPercentage_;
            set => this.RaiseAndSetIfChanged(ref highJogFeedPercentage_, value);
        }
        private double highJogFeedPercentage_ = DEFAULT_HIGH_JOG_FEED_PER;

        /// <summary>
        /// None is the default, so an AND test against a homed mask always passes.
        /// </summary>
        private const AxisPresenceFlags DEFAULT_REQUIRED_HOMED_AXES = AxisPresenceFlags.None;
        public AxisPresenceFlags RequiredHomedAxes
        {
            get => requiredHomedAxes_;
            set => this.RaiseAndSetIfChanged(ref requiredHomedAxes_, value);
        }
        private AxisPresenceFlags requiredHomedAxes_ = DEFAULT_REQUIRED_HOMED_AXES;
    }
}
