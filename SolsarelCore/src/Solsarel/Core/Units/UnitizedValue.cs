using Newtonsoft.Json;

namespace Solsarel.Core.Units
{
    /// <summary>A value together with the unit it is given in.</summary>
    public class UnitizedValue<T>
    {
        public UnitDetail Units { get; }

        public T Value { get; }

        [JsonConstructor]
        public UnitizedValue(UnitDetail units, T value)
        {
            Units = units;
            Value = value;
        }

        public override string ToString() => $"{Value} {Units?.Abbreviation}";
    }
}
