/*
 * Tests the default unit provider: abbreviation lookup, conversion factors between units of one
 * quantity, user units spreading to related types, and position conversion that keeps linear and
 * angular units apart.
 */
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Xunit;

namespace Solsarel.Tests.Core
{
    public class UnitsTests
    {
        private readonly DefaultUnitDetailProvider units_ = new DefaultUnitDetailProvider();

        [Fact]
        public void ConversionFactorsTurnValuesIntoTheOtherUnit()
        {
            var inch = units_.GetUnitByAbbreviation("in");
            var mm = units_.GetUnitByAbbreviation("MM");

            // GetConversionTo is the factor that turns inches into millimetres (1 in × 25.4 = 25.4
            // mm); GetConversionFrom is its reciprocal.
            Assert.Equal(25.4, inch.GetConversionTo(mm), 9);
            Assert.Equal(1 / 25.4, inch.GetConversionFrom(mm), 9);
            // Lookup ignores case ("MM") and also accepts "inch" for the same instance.
            Assert.Same(inch, units_.GetUnitByAbbreviation("inch"));
            Assert.Null(units_.GetUnitByAbbreviation("furlong"));
            // A unit of another quantity does not convert.
            Assert.Equal(1.0, inch.GetConversionTo(units_.GetUnitByAbbreviation("deg")));
            // The factor from rad to deg is 180/π, so multiplying by π gives 180.
            Assert.Equal(180.0, units_.GetUnitByAbbreviation("rad").GetConversionTo(units_.GetUnitByAbbreviation("deg")) * System.Math.PI, 9);
        }

        [Fact]
        public void UserUnitsFollowTheAssignmentAndRefuseAnotherQuantity()
        {
            // Assigning inches under Length also changes the Linear unit and turns the CutSpeed
            // unit into in/min.
            units_.AssignUserUnit(UnitDetailType.Length, units_.GetUnitByAbbreviation("in"));

            Assert.Equal("in", units_.GetUserUnit(UnitDetailType.Linear).Abbreviation);
            Assert.Equal("in/min", units_.GetUserUnit(UnitDetailType.CutSpeed).Abbreviation);
            // Assigning a linear unit to Angle throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => units_.AssignUserUnit(UnitDetailType.Angle, units_.GetUnitByAbbreviation("mm")));
        }

        [Fact]
        public void UnitizedPositionConvertsLinearAndAngularAxesSeparately()
        {
            // The position is X 1, Y 2, Z 3, A π, and the last component, W, is 0.5; the asserts
            // below show that W converts as a length.
            var offset = new UnitizedPosition(units_.GetUnitByAbbreviation("in"), units_.GetUnitByAbbreviation("rad"),
                new Position(1, 2, 3, System.Math.PI, 0, 0, 0, 0, 0.5));

            var converted = offset.GetInNewUnits(units_.GetUnitByAbbreviation("mm"), units_.GetUnitByAbbreviation("deg"));

            Assert.Equal(25.4, converted.Position.X, 9);
            // Z is 3 in × 25.4 = 76.2 mm, and W is 0.5 in × 25.4 = 12.7 mm.
            Assert.Equal(76.2, converted.Position.Z, 9);
            Assert.Equal(12.7, converted.Position.W, 9);
            Assert.Equal(180.0, converted.Position.A, 9);
            // With conversion, both describe the same physical point; without it, the raw numbers
            // differ.
            Assert.True(converted.ValueEquals(offset, convertUnits: true));
            Assert.False(converted.ValueEquals(offset, convertUnits: false));
        }
    }
}
