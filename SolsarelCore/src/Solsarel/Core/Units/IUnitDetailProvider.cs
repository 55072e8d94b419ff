using System.Collections.Generic;

namespace Solsarel.Core.Units
{
    /// <summary>
    /// The units the application knows, the unit the user works in for each quantity, and the
    /// display format of each unit.
    /// </summary>
    public interface IUnitDetailProvider : IValueFormatProvider<UnitDetail>
    {
        IEnumerable<UnitDetail> GetAvailableUnits();

        /// <summary>The known unit with that abbreviation (any case, "inch" etc. accepted), or null.</summary>
        UnitDetail GetUnitByAbbreviation(string abbreviation);

        UnitDetail GetUserUnit(UnitDetailType type);

        void AssignUserUnit(UnitDetailType type, UnitDetail unit);
    }
}
