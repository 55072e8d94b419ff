/*
 * Merges an overlay configuration onto a base configuration. For scalar properties, the overlay's
 * value wins unless it equals the property's default, in which case the base value is used, so an
 * overlay cannot push a property back to its default over a base that differs. Object-valued parts
 * defer to IOverlayableConfig.OverlayOnBase. Collections are merged by pairing items that share a
 * key read by reflection through a dotted property path.
 */
using Solsarel.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    public static class OverlayHelpers
    {
        /// <summary>
        /// The IniTitledProperty overloads cast their arguments to the TitledProperty base type and
        /// forward to the matching overload below, keeping the same rules.
        /// </summary>
        public static string OverlayOnBase(IniTitledProperty<string> overlay, IniTitledProperty<string> baseConfig, IniTitledProperty<string> defaultConfig)
        => OverlayOnBase((Solsarel.Core.Gui.TitledProperty<string>)overlay, (Solsarel.Core.Gui.TitledProperty<string>)baseConfig, (Solsarel.Core.Gui.TitledProperty<string>)defaultConfig);

        public static bool OverlayOnBase(IniTitledProperty<bool> overlay, IniTitledProperty<bool> baseConfig, IniTitledProperty<bool> defaultConfig)
        => OverlayOnBase((Solsarel.Core.Gui.TitledProperty<bool>)overlay, (Solsarel.Core.Gui.TitledProperty<bool>)baseConfig, (Solsarel.Core.Gui.TitledProperty<bool>)defaultConfig);

        public static double OverlayOnBase(IniTitledProperty<double> overlay, IniTitledProperty<double> baseConfig, IniTitledProperty<double> defaultConfig, double scaledVariance)
        => OverlayOnBase((Solsarel.Core.Gui.TitledProperty<double>)overlay, (Solsarel.Core.Gui.TitledProperty<double>)baseConfig, (Solsarel.Core.Gui.TitledProperty<double>)defaultConfig, scaledVariance);

        public static int OverlayOnBase(IniTitledProperty<int> overlay, IniTitledProperty<int> baseConfig, IniTitledProperty<int> defaultConfig)
        => OverlayOnBase((Solsarel.Core.Gui.TitledProperty<int>)overlay, (Solsarel.Core.Gui.TitledProperty<int>)baseConfig, (Solsarel.Core.Gui.TitledProperty<int>)defaultConfig);

        /// <summary>
        /// Example: with default "mm" and base "inch", an overlay of "mm" yields "inch" and an
        /// overlay of "cm" yields "cm". A null overlay also yields the base, and defaultConfig may
        /// be null here, unlike in the other overloads.
        /// </summary>
        public static string OverlayOnBase(Solsarel.Core.Gui.TitledProperty<string> overlay, Solsarel.Core.Gui.TitledProperty<string> baseConfig, Solsarel.Core.Gui.TitledProperty<string> defaultConfig)
        {
            if (overlay.Value == null)
                return baseConfig.Value;
            if (defaultConfig != null && overlay.Value == defaultConfig.Value)
                return baseConfig.Value;
            return overlay.Value;
        }

        /// <summary>
        /// With default false and base true, an overlay of false yields true, so a false overlay
        /// can never override a true base.
        /// </summary>
        public static bool OverlayOnBase(Solsarel.Core.Gui.TitledProperty<bool> overlay, Solsarel.Core.Gui.TitledProperty<bool> baseConfig, Solsarel.Core.Gui.TitledProperty<bool> defaultConfig)
        {
            if (overlay.Value == defaultConfig.Value)
                return baseConfig.Value;
            return overlay.Value;
        }

        /// <summary>
        /// The overlay counts as unchanged when IsEqual, given scaledVariance, reports it equal to
        /// the default, rather than by exact equality.
        /// </summary>
        public static double OverlayOnBase(Solsarel.Core.Gui.TitledProperty<double> overlay, Solsarel.Core.Gui.TitledProperty<double> baseConfig, Solsarel.Core.Gui.TitledProperty<double> defaultConfig, double scaledVariance)
        {
            if (overlay.Value.IsEqual(defaultConfig.Value, scaledVariance))
                return baseConfig.Value;
            return overlay.Value;
        }

        /// <summary>
        /// The int overload and the enum overloads below apply the same rule using ==.
        /// </summary>
        public static int OverlayOnBase(Solsarel.Core.Gui.TitledProperty<int> overlay, Solsarel.Core.Gui.TitledProperty<int> baseConfig, Solsarel.Core.Gui.TitledProperty<int> defaultConfig)
        {
            if (overlay.Value == defaultConfig.Value)
                return baseConfig.Value;
            return overlay.Value;
        }

        public static MachineLogicOperator OverlayOnBase(Solsarel.Core.Gui.TitledProperty<MachineLogicOperator> overlay, Solsarel.Core.Gui.TitledProperty<MachineLogicOperator> baseConfig, Solsarel.Core.Gui.TitledProperty<MachineLogicOperator> defaultConfig)
        {
            if (overlay.Value == defaultConfig.Value)
                return baseConfig.Value;
            return overlay.Value;
        }

        public static MachinePositionDependentOutputForceValue OverlayOnBase(Solsarel.Core.Gui.TitledProperty<MachinePositionDependentOutputForceValue> overlay, Solsarel.Core.Gui.TitledProperty<MachinePositionDependentOutputForceValue> baseConfig, Solsarel.Core.Gui.TitledProperty<MachinePositionDependentOutputForceValue> defaultConfig)
        {
            if (overlay.Value == defaultConfig.Value)
                return baseConfig.Value;
            return overlay.Value;
        }

        public static MachineDeviceOutputEmergencyPolicy OverlayOnBase(Solsarel.Core.Gui.TitledProperty<MachineDeviceOutputEmergencyPolicy> overlay, Solsarel.Core.Gui.TitledProperty<MachineDeviceOutputEmergencyPolicy> baseConfig, Solsarel.Core.Gui.TitledProperty<MachineDeviceOutputEmergencyPolicy> defaultConfig)
        {
            if (overlay.Value == defaultConfig.Value)
                return baseConfig.Value;
            return overlay.Value;
        }

        public static AxisRenderRole OverlayOnBase(Solsarel.Core.Gui.TitledProperty<AxisRenderRole> overlay, Solsarel.Core.Gui.TitledProperty<AxisRenderRole> baseConfig, Solsarel.Core.Gui.TitledProperty<AxisRenderRole> defaultConfig)
        {
            if (overlay.Value == defaultConfig.Value)
                return baseConfig.Value;
            return overlay.Value;
        }

        /// <summary>
        /// A null overlay returns the base unchanged, which may be null. Otherwise the overlay
        /// merges itself, and a result that is not a T comes back as null.
        /// </summary>
        public static T? OverlayOnBase<T>(T? overlay, T? baseConfig) where T : class, IOverlayableConfig
        {
            if (overlay == null)
                return baseConfig;
            else
                return overlay?.OverlayOnBase(baseConfig) as T;
        }

        /// <summary>
        /// The result lists overlay items in their own order, each merged with the first base item
        /// that has an equal key. Base items whose key matches nothing already in the result are
        /// then appended. Every item must yield a non-null value for eqPropName, because Equals is
        /// called on it.
        /// </summary>
        public static IEnumerable<T> OverlayOnBase<T>(IEnumerable<T> overlay, IEnumerable<T> baseConfig, string eqPropName) where T : class, IOverlayableConfig
        {
            var result = new List<T>();
            foreach (var over in overlay)
            {
                var found = baseConfig.FirstOrDefault(x => GetPropertyValue(x, eqPropName)!.Equals(GetPropertyValue(over, eqPropName)));
                if (found != null)
                    result.Add(OverlayOnBase<T>(over, found)!);
                else
                    result.Add(over);
            }
            // This check runs against the result list, not the overlay, so base items are compared
            // with the merged items.
            foreach (var item in baseConfig)
            {
                if (result.FirstOrDefault(x => GetPropertyValue(x, eqPropName)!.Equals(GetPropertyValue(item, eqPropName))) == null)
                    result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// A dotted path is resolved one segment at a time, so "Coordinate.Value" reads Coordinate
        /// and then its Value. A missing public property gives null, and a null partway along
        /// throws ArgumentNullException on the next step.
        /// </summary>
        private static object? GetPropertyValue(object? src, string propName)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (propName == null)
                throw new ArgumentNullException(nameof(propName));
            if (propName.Contains("."))
            {
                var temp = propName.Split(new char[] { '.' }, 2);
                return GetPropertyValue(GetPropertyValue(src, temp[0]), temp[1]);
            }
            else
                return src.GetType().GetProperty(propName)?.GetValue(src, null);
        }
    }
}
