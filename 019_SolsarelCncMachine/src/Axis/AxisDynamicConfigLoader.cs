/*
 * Static helpers that prepare saved per-axis dynamic settings before use. GetMissingDefaults
 * builds entries from the machine axis values for axes that allow some override but have no saved
 * entry. ResolveApplicableConfigs keeps only saved entries whose axis exists and whose unit
 * abbreviation resolves to a unit of that axis's type, and reports every skipped entry through the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Axis {
	public static class AxisDynamicConfigLoader {
		public static IReadOnlyList<AxisDynamicConfig> GetMissingDefaults(IEnumerable<AxisDynamicConfig> saved,
				IEnumerable<MachineAxisConfig> axes,
				UnitDetail linearUnits,
				UnitDetail angularUnits) {
			if (axes == null) {
				throw new ArgumentNullException(nameof(axes));
			}

			if (linearUnits == null) {
				throw new ArgumentNullException(nameof(linearUnits));
			}

			if (angularUnits == null) {
				throw new ArgumentNullException(nameof(angularUnits));
			}

			// A null saved list counts as empty, and null entries are skipped.
			var savedIndices = new HashSet<int>(
				(saved ?? Enumerable.Empty<AxisDynamicConfig>())
					.Where(entry => entry != null)
					.Select(entry => entry.Index.Value));
			var missingDefaults = new List<AxisDynamicConfig>();

			foreach (var axis in axes) {
				if (axis.IsPlaceholder) {
					continue;
				}

				var overridesAllowed = axis.AllowMinLimitOverride.Value ||
					axis.AllowMaxLimitOverride.Value ||
					axis.AllowTrajParamOverride.Value;
				// HashSet.Add both checks for and records the index. For example, with saved {0}
				// and overridable axes 0, 1 and another 1, only one default is made, for index 1.
				if (!overridesAllowed || !savedIndices.Add(axis.Index.Value)) {
					continue;
				}

				// Angular units apply to angular axes; every other unit type gets the linear
				// units.
				var units = axis.UnitType == UnitDetailType.Angular ? angularUnits : linearUnits;
				missingDefaults.Add(new AxisDynamicConfig(
					axis.Index.Value,
					units,
					axis.MinLimit.Value,
					axis.MaxLimit.Value,
					axis.MaxVelocity.Value,
					axis.MaxAcceleration.Value));
			}

			return missingDefaults;
		}

		public static IReadOnlyList<AxisDynamicConfig> ResolveApplicableConfigs(IEnumerable<AxisDynamicConfig> saved,
				IEnumerable<MachineAxisConfig> axes,
				IUnitDetailProvider units,
				Action<string> reportIgnored) {
			if (axes == null) {
				throw new ArgumentNullException(nameof(axes));
			}

			if (units == null) {
				throw new ArgumentNullException(nameof(units));
			}

			// ToDictionary throws if two machine axes share an index.
			var axesByIndex = axes.ToDictionary(axis => axis.Index.Value);
			var applicable = new List<AxisDynamicConfig>();

			foreach (var entry in saved ?? Enumerable.Empty<AxisDynamicConfig>()) {
				if (entry == null) {
					// reportIgnored may be null, and each report is then skipped.
					reportIgnored?.Invoke("Ignoring a null dynamic axis settings entry.");
					continue;
				}

				if (!axesByIndex.TryGetValue(entry.Index.Value, out var axis)) {
					reportIgnored?.Invoke(
						$"Ignoring dynamic settings for absent axis index {entry.Index.Value}; saved settings are retained.");
					continue;
				}

				var unitAbbreviation = entry.Units.Abbreviation;
				var unit = string.IsNullOrWhiteSpace(unitAbbreviation)
					? null
					: units.GetUnitByAbbreviation(unitAbbreviation);
				// A blank abbreviation, an unknown one, or a unit of the wrong type (for example,
				// a linear unit on an angular axis) skips the entry.
				if (unit == null || unit.UnitType != axis.UnitType) {
					reportIgnored?.Invoke(
						$"Ignoring dynamic settings for axis {axis.Coordinate.Value} (index {entry.Index.Value}): " +
						$"invalid units '{unitAbbreviation}'; configured defaults remain in use and saved settings are retained.");
					continue;
				}

				applicable.Add(entry.ResolveConfigUnits(units));
			}

			return applicable;
		}
	}
}
