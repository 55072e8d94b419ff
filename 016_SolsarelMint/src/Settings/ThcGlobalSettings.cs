/*
 * Holds the global THC tuning values as notifying properties, each starting from a named default
 * constant. Every setter raises PropertyChanged only when the new value differs from the current
 * one, and no setter checks ranges. The constructor sets the base-class version, persistence kind,
 * type and name; no Category is assigned.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Core;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class ThcGlobalSettings : SettingsObject
    {

        #region PlasmaDivisor
        /// <summary>
        /// DefaultValueAttribute sets nothing by itself, so the field initializer uses the same
        /// constant. Both must change together, or the declared default and the real starting value
        /// will differ. This default is 50.
        /// </summary>
        const double DEFAULT_DIVISOR = 50d;
        double plasmaDivisor_ = DEFAULT_DIVISOR;
        [DefaultValue(DEFAULT_DIVISOR)]
        public double PlasmaDivisor
        {
            get => plasmaDivisor_;
            set => this.RaiseAndSetIfChanged(ref plasmaDivisor_, value);
        }

        #endregion

        #region CorrectionKp
        /// <summary>
        /// Starts at 50, the same number as the divisor but in a separate constant, so either can
        /// change alone.
        /// </summary>
        const double DEFAULT_CORRECTION_KP = 50d;
        double correctionKp_ = DEFAULT_CORRECTION_KP;
        [DefaultValue(DEFAULT_CORRECTION_KP)]
        public double CorrectionKp
        {
            get => correctionKp_;
            set => this.RaiseAndSetIfChanged(ref correctionKp_, value);
        }
        #endregion

        #region CorrectionKd

        /// <summary>
        /// Starts at 25, half of CorrectionKp's default.
        /// </summary>
        const double DEFAULT_CORRECTION_KD = 25d;
        double correctionKd_ = DEFAULT_CORRECTION_KD;
        [DefaultValue(DEFAULT_CORRECTION_KD)]
        public double CorrectionKd
        {
            get => correctionKd_;
            set => this.RaiseAndSetIfChanged(ref correctionKd_, value);
        }
        #endregion

        #region VelocityTolerance

        /// <summary>
        /// Starts at 0.05.
        /// </summary>
        const double DEFAULT_VEL_TOL = 0.05d;
        double velocityTolerance_ = DEFAULT_VEL_TOL;
        [DefaultValue(DEFAULT_VEL_TOL)]
        public double VelocityTolerance
        {
            get => velocityTolerance_;
            set => this.RaiseAndSetIfChanged(ref velocityTolerance_, value);
        }
        #endregion

        #region SamplingVelocityThreshold

        /// <summary>
        /// Starts at 0.9.
        /// </summary>
        const double DEFAULT_SAMPLING_VEL_THRESH = 0.9d;
        double samplingVelocityThreshold_ = DEFAULT_SAMPLING_VEL_THRESH;
        [DefaultValue(DEFAULT_SAMPLING_VEL_THRESH)]
        public double SamplingVelocityThreshold
        {
            get => samplingVelocityThreshold_;
            set => this.RaiseAndSetIfChanged(ref samplingVelocityThreshold_, value);
        }
        #endregion

        #region VoltageTolerance

        /// <summary>
        /// Starts at 1.
        /// </summary>
        const double DEFAULT_VOL_TOL = 1d;
        double voltageTolerance_ = DEFAULT_VOL_TOL;
        [DefaultValue(DEFAULT_VOL_TOL)]
        public double VoltageTolerance
        {
            get => voltageTolerance_;
            set => this.RaiseAndSetIfChanged(ref voltageTolerance_, value);
        }
        #endregion

        #region AutoSampleVoltage
        /// <summary>
        /// Both boolean options start false, which is also what an uninitialized bool field would
        /// hold.
        /// </summary>
        const bool DEFAULT_AUTO_SAMPLE_VOLTAGE = false;
        bool autoSampleVoltage_ = DEFAULT_AUTO_SAMPLE_VOLTAGE;
        [DefaultValue(DEFAULT_AUTO_SAMPLE_VOLTAGE)]
        public bool AutoSampleVoltage
        {
            get => autoSampleVoltage_;
            set => this.RaiseAndSetIfChanged(ref autoSampleVoltage_, value);
        }
        #endregion

        #region EnableSoftArcOkay
        const bool DEFAULT_ENABLE_SOFT_ARCOK = false;
        bool enableSoftArcOkay_ = DEFAULT_ENABLE_SOFT_ARCOK;
        [DefaultValue(DEFAULT_ENABLE_SOFT_ARCOK)]
        public bool EnableSoftArcOkay
        {
            get => enableSoftArcOkay_;
            set => this.RaiseAndSetIfChanged(ref enableSoftArcOkay_, value);
        }
        #endregion

        #region SoftArcOkayMs

        /// <summary>
        /// Starts at 100. It is an int, so fractional values cannot be stored.
        /// </summary>
        const int DEFAULT_SOFT_ARCOK_MS = 100;
        int softArcOkMs_ = DEFAULT_SOFT_ARCOK_MS;
        [DefaultValue(DEFAULT_SOFT_ARCOK_MS)]
        public int SoftArcOkayMs
        {
            get => softArcOkMs_;
            set => this.RaiseAndSetIfChanged(ref softArcOkMs_, value);
        }
        #endregion

        #region SoftArcOkayVoltage
        /// <summary>
        /// Starts at 65.
        /// </summary>
        const double DEFAULT_SOFT_ARCOK_VOLT = 65d;
        double softArcOkVoltage_ = DEFAULT_SOFT_ARCOK_VOLT;
        [DefaultValue(DEFAULT_SOFT_ARCOK_VOLT)]
        public double SoftArcOkayVoltage
        {
            get => softArcOkVoltage_;
            set => this.RaiseAndSetIfChanged(ref softArcOkVoltage_, value);
        }
        #endregion

        #region Flameout



        /// <summary>
        /// Starts at 100, the same default as SoftArcOkayMs but held in its own constant.
        /// </summary>
        const int DEFAULT_FLAMEOUT_MS = 100;
        int flameoutMs_ = DEFAULT_FLAMEOUT_MS;
        [DefaultValue(DEFAULT_FLAMEOUT_MS)]
        public int FlameoutMs
        {
            get => flameoutMs_;
            set => this.RaiseAndSetIfChanged(ref flameoutMs_, value);
        }

        #endregion

        /// <summary>
        /// Version 2 and the Local/User classification match the lifter and tube stabilizer
        /// settings; the name "thc-global" is what sets this object apart.
        /// </summary>
        public ThcGlobalSettings()
        {
            Version = 2;

            PersistanceType = SettingPersistanceType.Local;
            Type = SettingsType.User;
            Name = "thc-global";
        }

    }
}
