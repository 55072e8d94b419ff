namespace Solsarel.Cnc.Machine
{
    /// <summary>
    /// Holds strings associated with common machine concepts.
    /// </summary>
    public static class MachineStrings
    {
        /// <summary>
        /// Gets a list of work offsets supported by most CNC's.
        /// </summary>
        public static readonly string[] WorkCoordinates =
        {
            "Machine",
            "G54",
            "G55",
            "G56",
            "G57",
            "G58",
            "G59",
            "G59.1",
            "G59.2",
            "G59.3"
        };

        /// <summary>
        /// Gets a list of supported axis letters, in the correct order.
        /// </summary>
        public static readonly string[] AxisNames =
        {
            "X",
            "Y",
            "Z",
            "A",
            "B",
            "C",
            "U",
            "V",
            "W"
        };

        /// <summary>
        /// Gets a list of G codes that apply only to lathes.
        /// </summary>
        public static readonly int[] LatheOnlyGCodes =
        {
            70,
            80,
            760
        };

        /// <summary>
        /// Gets the string abbreviation for seconds time units.
        /// </summary>
        public const string TimeUnitsSecondsStr = "s";

        /// <summary>
        /// Gets the string abbreviation for minutes time units.
        /// </summary>
        public const string TimeUnitsMinutesStr = "min";

        /// <summary>
        /// Gets the string abbreviation for seconds time units.
        /// </summary>
        public const string TimeUnitsSecondsStru = "S";

        /// <summary>
        /// Gets the string abbreviation for minutes time units.
        /// </summary>
        public const string TimeUnitsMinutesStru = "MIN";

        /// <summary>
        /// Gets the string abbreviation for millimeters.
        /// </summary>
        public const string LinearUnitsMmStr = "mm";

        /// <summary>
        /// Gets the string abbreviation for inches.
        /// </summary>
        public const string LinearUnitsInStr = "in";

        /// <summary>
        /// Gets the string abbreviation for centimeters.
        /// </summary>
        public const string LinearUnitsCmStr = "cm";

        /// <summary>
        /// Gets the string abbreviation for millimeters.
        /// </summary>
        public const string LinearUnitsMmStru = "MM";

        /// <summary>
        /// Gets the string abbreviation for inches.
        /// </summary>
        public const string LinearUnitsInStru = "IN";

        /// <summary>
        /// Gets the string abbreviation for centimeters.
        /// </summary>
        public const string LinearUnitsCmStru = "CM";

        /// <summary>
        /// Gets the string abbreviation for degrees.
        /// </summary>
        public const string AngUnitsDegStr = "deg";

        /// <summary>
        /// Gets the string abbreviation for radians.
        /// </summary>
        public const string AngUnitsRadStr = "rad";

        /// <summary>
        /// Gets the string abbreviation for grads.
        /// </summary>
        public const string AngUnitsGradStr = "grad";

        /// <summary>
        /// Gets the string abbreviation for degrees.
        /// </summary>
        public const string AngUnitsDegStru = "DEG";

        /// <summary>
        /// Gets the string abbreviation for radians.
        /// </summary>
        public const string AngUnitsRadStru = "RAD";

        /// <summary>
        /// Gets the string abbreviation for grads.
        /// </summary>
        public const string AngUnitsGradStru = "GRAD";

        /// <summary>
        /// Gets the name for the all axis, when showing entries
        /// per axis in an offset table.
        /// </summary>
        public const string AxisAllName = "All";

        /// <summary>
        /// Error message for when the given left and right halves
        /// of a dual value's don't have same valid axes list.
        /// </summary>
        public const string DualUnitValidAxesMustMatch = "left and right must have same valid axes";

        /// <summary>
        /// Message text used when the axis list given to homing control is invalid.
        /// </summary>
        public const string InvalidHomingAxisInList = "Invalid axis list in homing control";
    }
}
