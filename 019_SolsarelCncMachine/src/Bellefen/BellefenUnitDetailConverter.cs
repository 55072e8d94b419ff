using System;
using System.Collections.Generic;
using System.Linq;
using Bellefen.Core;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Bellefen
{
    /// <summary>
    /// Maps the controller's unit enums to the application's units, found by abbreviation among
    /// the units given (in, mm, cm; deg, rad, grad). A unit that is not among them gives
    /// null.
    /// </summary>
    public class BellefenUnitDetailConverter :
        IUnitDetailConverter<LinearUnits>,
        IUnitDetailConverter<AngularUnits>
    {
        private readonly List<UnitDetail> units_;

        public BellefenUnitDetailConverter(IEnumerable<UnitDetail> units)
        {
            units_ = units?.ToList() ?? throw new ArgumentNullException(nameof(units));
        }

        public UnitDetail GetUnitDetail(LinearUnits value)
        {
            switch (value)
            {
                case LinearUnits.IN: return Find("in");
                case LinearUnits.CM: return Find("cm");
                default: return Find("mm");
            }
        }

        public UnitDetail GetUnitDetail(AngularUnits value)
        {
            switch (value)
            {
                case AngularUnits.Radian: return Find("rad");
                case AngularUnits.Grad: return Find("grad");
                default: return Find("deg");
            }
        }

        private UnitDetail Find(string abbreviation)
        {
            return units_.FirstOrDefault(u => string.Equals(u.Abbreviation, abbreviation, StringComparison.OrdinalIgnoreCase));
        }
    }
}
