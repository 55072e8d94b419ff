/*
 * Persists a bore diameter and bore depth for each gauge, keyed by gauge name, as a machine-level
 * settings group. Profiles live in an observable collection whose item changes are re-raised as a
 * Profiles property change, so edits inside the list are reported as well as swaps of the whole
 * list. GetOrCreateProfile returns a stored profile only if it passes validation, and otherwise
 * writes one built from the gauge's inch dimensions. StoreProfile validates the caller's values
 * before writing. Both write through ReplaceProfile, which overwrites the first entry with a
 * matching id or appends a new one.
 */
#nullable enable

namespace Solsarel.Cnc.Cam.Wizards
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using Solsarel.Cnc.Core.Settings;
    using Solsarel.Core.Units;
    using Newtonsoft.Json;
    using ReactiveUI;

    public sealed class CalibrationGaugeProfile
    {
        /// <summary>
        /// Deserialization goes through this constructor; a null id becomes empty, which IsValid
        /// rejects, so GetOrCreateProfile overwrites such a profile with defaults.
        /// </summary>
        [JsonConstructor]
        public CalibrationGaugeProfile(
            string gaugeId,
            UnitizedValue<double> boreDiameter,
            UnitizedValue<double> boreDepth)
        {
            GaugeId = gaugeId ?? string.Empty;
            BoreDiameter = boreDiameter;
            BoreDepth = boreDepth;
        }

        public string GaugeId { get; }

        public UnitizedValue<double> BoreDiameter { get; }

        public UnitizedValue<double> BoreDepth { get; }
    }

    public sealed class CalibrationGaugeSettings : SettingsObject
    {
        private ObservableCollection<CalibrationGaugeProfile>? profiles_;

        public ObservableCollection<CalibrationGaugeProfile>? Profiles {
            get => profiles_;
            // The handler moves from the old collection to the new one; without the unsubscribe, a
            // replaced list would keep raising Profiles notifications for this object.
            set {
                var previous = profiles_;
                this.RaiseAndSetIfChanged(ref profiles_, value);

                if (previous != null) {
                    previous.CollectionChanged -= Profiles_CollectionChanged;
                }

                if (profiles_ != null) {
                    profiles_.CollectionChanged += Profiles_CollectionChanged;
                }
            }
        }

        public CalibrationGaugeSettings()
        {
            Version = 1;
            PersistanceType = SettingPersistanceType.Machine;
            Type = SettingsType.Group;
            Category = "machine";
            Name = "calibration-gauges";
            Profiles = new ObservableCollection<CalibrationGaugeProfile>();
        }

        public CalibrationGaugeProfile GetOrCreateProfile(CalibrationGauge gauge, IUnitDetailProvider units)
        {
            if (gauge == null) {
                throw new ArgumentNullException(nameof(gauge));
            }

            if (units == null) {
                throw new ArgumentNullException(nameof(units));
            }

            CalibrationGaugeProfile? profile = FindProfile(gauge.Name);
            // A stored profile with a blank id, non-linear units, or a non-positive or non-finite
            // value fails here and is overwritten rather than returned.
            if (IsValid(profile)) {
                return profile!;
            }

            // For Default this yields a diameter of 2 in (radius 1 doubled) and a depth of 0.75 in
            // (FullHeightInch).
            UnitDetail inch = units.GetUnitByAbbreviation("in");
            var defaultProfile = new CalibrationGaugeProfile(
                gauge.Name,
                new UnitizedValue<double>(inch, 2 * gauge.BoreRadiusInch),
                new UnitizedValue<double>(inch, gauge.FullHeightInch));
            ReplaceProfile(defaultProfile);
            return defaultProfile;
        }

        public void StoreProfile(string gaugeId, UnitizedValue<double> boreDiameter, UnitizedValue<double> boreDepth)
        {
            var profile = new CalibrationGaugeProfile(gaugeId, boreDiameter, boreDepth);
            if (!IsValid(profile)) {
                throw new ArgumentException("Calibration gauge dimensions must be positive linear values.");
            }

            ReplaceProfile(profile);
        }

        private CalibrationGaugeProfile? FindProfile(string? gaugeId)
        {
            // Ids match ignoring case, and only the first match counts, so ids differing only in
            // letter case share one profile.
            return Profiles?.FirstOrDefault(x =>
                string.Equals(x?.GaugeId, gaugeId, StringComparison.OrdinalIgnoreCase));
        }

        private void ReplaceProfile(CalibrationGaugeProfile replacement)
        {
            if (Profiles == null) {
                Profiles = new ObservableCollection<CalibrationGaugeProfile>();
            }

            CalibrationGaugeProfile? existing = FindProfile(replacement.GaugeId);
            if (existing == null) {
                Profiles.Add(replacement);
                return;
            }

            // Replacing by index raises a Replace change that Profiles_CollectionChanged turns
            // into a Profiles notification, just as Add does.
            int index = Profiles.IndexOf(existing);
            Profiles[index] = replacement;
        }

        private static bool IsValid(CalibrationGaugeProfile? profile)
        {
            return profile != null
                && !string.IsNullOrWhiteSpace(profile.GaugeId)
                && IsPositiveLinear(profile.BoreDiameter)
                && IsPositiveLinear(profile.BoreDepth);
        }

        /// <summary>
        /// NaN already fails the &gt; 0 test, but positive infinity passes it, so the IsInfinity
        /// check is what rejects infinite values; units must also be of linear type.
        /// </summary>
        private static bool IsPositiveLinear(UnitizedValue<double>? value)
        {
            return value != null
                && value.Units?.UnitType == UnitDetailType.Linear
                && value.Value > 0
                && !double.IsNaN(value.Value)
                && !double.IsInfinity(value.Value);
        }

        private void Profiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Profiles));
        }
    }
}
