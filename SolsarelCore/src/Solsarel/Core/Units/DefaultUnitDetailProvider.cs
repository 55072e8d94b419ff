/*
 * Supplies a fixed set of units with their display formats, resolves abbreviations and aliases to
 * units, and tracks the unit the user works in for each measurement type. The unit list is built
 * from the keys of the format table, so a unit appears only when it has a format. Lookups by
 * abbreviation go through the alias table first. The user unit table is guarded by a lock, and
 * changing the linear unit also changes the cut speed unit when a matching per-minute unit exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Core.Units
{
    /// <summary>
    /// The application's units: inch, millimetre, centimetre; degree, radian, grad; second,
    /// millisecond, minute; volt; ampere; inch and millimetre per minute. The user starts in
    /// millimetres, degrees, seconds, volts, amperes and mm/min; assigning a linear user unit
    /// also moves the cut speed unit to that length per minute.
    /// </summary>
    public class DefaultUnitDetailProvider : IUnitDetailProvider
    {
        /// <summary>
        /// Ids are grouped by type in tens: 1 to 3 linear, 10 to 12 angular, 20 to 22 time, 30
        /// voltage, 40 current, 50 and 51 cut speed.
        /// </summary>
        public static readonly UnitDetail Inch = new UnitDetail(1, 0, "Inch", "in", UnitDetailType.Linear, 25.4);
        public static readonly UnitDetail Millimeter = new UnitDetail(2, 0, "Millimeter", "mm", UnitDetailType.Linear, 1.0);
        public static readonly UnitDetail Centimeter = new UnitDetail(3, 0, "Centimeter", "cm", UnitDetailType.Linear, 10.0);
        public static readonly UnitDetail Degree = new UnitDetail(10, 0, "Degree", "deg", UnitDetailType.Angular, 1.0);
        public static readonly UnitDetail Radian = new UnitDetail(11, 0, "Radian", "rad", UnitDetailType.Angular, 180.0 / Math.PI);
        public static readonly UnitDetail Grad = new UnitDetail(12, 0, "Grad", "grad", UnitDetailType.Angular, 0.9);
        public static readonly UnitDetail Second = new UnitDetail(20, 0, "Second", "s", UnitDetailType.Time, 1.0);
        public static readonly UnitDetail Millisecond = new UnitDetail(21, 0, "Millisecond", "ms", UnitDetailType.Time, 0.001);
        public static readonly UnitDetail Minute = new UnitDetail(22, 0, "Minute", "min", UnitDetailType.Time, 60.0);
        public static readonly UnitDetail Volt = new UnitDetail(30, 0, "Volt", "V", UnitDetailType.Voltage, 1.0);
        public static readonly UnitDetail Ampere = new UnitDetail(40, 0, "Ampere", "A", UnitDetailType.Current, 1.0);
        /// <summary>
        /// The speed units carry the same last argument as their length units: 25.4 like Inch and
        /// 1.0 like Millimeter.
        /// </summary>
        public static readonly UnitDetail InchPerMinute = new UnitDetail(50, 0, "Inch per Minute", "in/min", UnitDetailType.CutSpeed, 25.4);
        public static readonly UnitDetail MillimeterPerMinute = new UnitDetail(51, 0, "Millimeter per Minute", "mm/min", UnitDetailType.CutSpeed, 1.0);

        /// <summary>
        /// Keys compare ignoring case, so 'Inches' and 'INCH' both map to 'in'; a value is found
        /// only if it is the abbreviation of a listed unit.
        /// </summary>
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "inch", "in" }, { "inches", "in" }, { "millimeter", "mm" }, { "millimeters", "mm" }, { "metric", "mm" },
            { "degree", "deg" }, { "degrees", "deg" }, { "radian", "rad" }, { "radians", "rad" },
            { "sec", "s" }, { "second", "s" }, { "seconds", "s" }, { "ipm", "in/min" }, { "mmpm", "mm/min" },
        };

        /// <summary>
        /// Built from the keys of formats_, so every listed unit has a format entry.
        /// </summary>
        private readonly List<UnitDetail> units_;
        private readonly Dictionary<UnitDetail, ValueFormat> formats_;
        /// <summary>
        /// Holds one unit per type; it is read and written only under sync_.
        /// </summary>
        private readonly Dictionary<UnitDetailType, UnitDetail> userUnits_;
        private readonly object sync_ = new object();

        public DefaultUnitDetailProvider()
        {
            formats_ = new Dictionary<UnitDetail, ValueFormat>()
            {
                { Inch, new ValueFormat(4, 5) },
                { Millimeter, new ValueFormat(3, 4) },
                { Centimeter, new ValueFormat(4, 5) },
                { Degree, new ValueFormat(3, 4) },
                { Radian, new ValueFormat(5, 6) },
                { Grad, new ValueFormat(3, 4) },
                { Second, new ValueFormat(2, 3) },
                { Millisecond, new ValueFormat(0, 1) },
                { Minute, new ValueFormat(3, 4) },
                { Volt, new ValueFormat(1, 2) },
                { Ampere, new ValueFormat(0, 1) },
                { InchPerMinute, new ValueFormat(1, 2) },
                { MillimeterPerMinute, new ValueFormat(0, 1) },
            };
            units_ = formats_.Keys.ToList();
            userUnits_ = new Dictionary<UnitDetailType, UnitDetail>
            {
                { UnitDetailType.Linear, Millimeter },
                { UnitDetailType.Angular, Degree },
                { UnitDetailType.Time, Second },
                { UnitDetailType.Voltage, Volt },
                { UnitDetailType.Current, Ampere },
                { UnitDetailType.CutSpeed, MillimeterPerMinute },
            };
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the provider's own list.
        /// </summary>
        public IEnumerable<UnitDetail> GetAvailableUnits() => units_.ToList();

        public UnitDetail GetUnitByAbbreviation(string abbreviation)
        {
            if (string.IsNullOrWhiteSpace(abbreviation))
            {
                return null;
            }

            var key = abbreviation.Trim();
            // The alias is looked up with the key after RemoveWhiteSpace; when no alias matches,
            // the trimmed text is kept. Example: ' Inches ' trims to 'Inches', which matches the
            // alias 'inches' ignoring case and becomes 'in'.
            if (Aliases.TryGetValue(key.RemoveWhiteSpace(), out var alias))
            {
                key = alias;
            }

            // Returns null when no abbreviation matches.
            return units_.FirstOrDefault(u => u.Abbreviation.CompareLowerNoWhitespace(key));
        }

        public UnitDetail GetUserUnit(UnitDetailType type)
        {
            lock (sync_)
            {
                // Null for a type without an assigned unit; the six types set in the constructor
                // always have one.
                return userUnits_.TryGetValue(type, out var unit) ? unit : null;
            }
        }

        /// <summary>Sets the user's unit for the type; a unit of another type is refused.</summary>
        public void AssignUserUnit(UnitDetailType type, UnitDetail unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException(nameof(unit));
            }

            // Example: assigning Degree as the Linear unit throws here before anything is changed.
            if (unit.UnitType != type)
            {
                throw new ArgumentException($"Unit {unit.Abbreviation} does not measure {type}.", nameof(unit));
            }

            lock (sync_)
            {
                userUnits_[type] = unit;
                if (type == UnitDetailType.Linear)
                {
                    // Builds the speed abbreviation from the linear one: 'in' gives 'in/min' and
                    // 'mm' gives 'mm/min', both listed. No unit has the abbreviation 'cm/min', so
                    // with Centimeter the cut speed unit stays as it was.
                    var speed = GetUnitByAbbreviation(unit.Abbreviation + "/min");
                    if (speed != null)
                    {
                        userUnits_[UnitDetailType.CutSpeed] = speed;
                    }
                }
            }
        }

        /// <summary>
        /// The format of the unit; a unit that is not one of these instances gets the format of
        /// the known unit with its abbreviation, else four decimals.
        /// </summary>
        public ValueFormat GetValueFormat(UnitDetail unit)
        {
            if (unit == null)
            {
                // A null unit gets the same fallback format as an unknown one.
                return new ValueFormat(4, 5);
            }

            // When this lookup misses, the unit is matched again by its abbreviation, so a unit
            // that is not one of the static instances but shares an abbreviation still gets that
            // listed format.
            if (formats_.TryGetValue(unit, out var format))
            {
                return format;
            }

            var known = GetUnitByAbbreviation(unit.Abbreviation);
            // The indexer is always satisfied here, because GetUnitByAbbreviation only returns
            // units from units_, which are the keys of formats_.
            return known != null ? formats_[known] : new ValueFormat(4, 5);
        }
    }
}
