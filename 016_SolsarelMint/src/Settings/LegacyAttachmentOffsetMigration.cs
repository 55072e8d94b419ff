/*
 * Moves attachment offsets from the legacy attachment configuration into the tool offset table. It
 * also detects attachments whose name changed unexpectedly between the legacy and current
 * configuration.
 */
namespace Solsarel.Mint.Settings;

using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Core;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;

internal static class LegacyAttachmentOffsetMigration
{
    /// <summary>
    /// Returns true only when a current config exists, its display name is not blank, and that name
    /// differs from the legacy description under CompareLowerNoWhitespace. One pairing is exempt:
    /// with both at index 0, legacy "Primary Head" against current "Plasma Torch" returns false,
    /// while the same names at index 1 return true.
    /// </summary>
    public static bool HasUnexpectedNameChange(
        AttachmentConfig legacy,
        MachineAttachmentConfig? current) =>
        current is not null &&
        !string.IsNullOrWhiteSpace(current.DisplayName.Value) &&
        !StringExtensions.CompareLowerNoWhitespace(legacy.Description.Value, current.DisplayName.Value) &&
        (legacy.Index.Value != 0 ||
         current.Index.Value != 0 ||
         !StringExtensions.CompareLowerNoWhitespace(legacy.Description.Value, "Primary Head") ||
         !StringExtensions.CompareLowerNoWhitespace(current.DisplayName.Value, "Plasma Torch"));

    public static void Import(
        IEnumerable<AttachmentConfig> attachments,
        ToolTableSettings tools,
        IUnitDetailProvider units)
    {
        foreach(var legacy in attachments)
        {
            var index = legacy.Index.Value;
            // Only indices 0 to 14 are migrated, and they map to tool numbers 41 to 55; for
            // example, index 3 becomes tool 44.
            if(index is < 0 or > 14)
                continue;

            var config = legacy.ResolveConfigUnits(units);
            var toolNumber = 41 + index;
            var offset = config.Offset.Value;
            var existing = tools.Offsets.FirstOrDefault(t => t.Index == toolNumber);

            // An existing tool's position is converted into the legacy offset's units so its
            // components can be combined with the legacy values; when there is no tool, a new
            // Position is used.
            var velsadexLocation = existing == null
                ? new Position()
                : new UnitizedPosition(
                        units.GetUnitByAbbreviation(existing.Offset.LinearUnits.Abbreviation),
                        units.GetUnitByAbbreviation(existing.Offset.AngularUnits.Abbreviation),
                        existing.Offset.Position)
                    .GetInNewUnits(offset.LinearUnits, offset.AngularUnits)
                    .Position;

            // X and Y always come from the legacy offset. Z comes from it only when the attachment
            // uses the Z axis; otherwise the tool's Z is kept. A, B and C always come from the
            // tool.
            var newOffset = new UnitizedPosition(
                offset.LinearUnits,
                offset.AngularUnits,
                new Position(
                    offset.Position.X,
                    offset.Position.Y,
                    config.UsesZAxis.Value ? offset.Position.Z : velsadexLocation.Z,
                    velsadexLocation.A,
                    velsadexLocation.B,
                    velsadexLocation.C));

            // Pocket defaults to the tool number, while diameter and description carry over from
            // any existing entry.
            var tool = new ToolOffset(
                toolNumber,
                newOffset,
                existing?.Pocket ?? toolNumber,
                existing?.Diameter,
                existing?.Description);
            // Replacing at the same list position keeps the table order; because of
            // FirstOrDefault, only the first entry with a given tool number is replaced.
            if(existing == null)
            {
                tools.Offsets.Add(tool);
            }
            else
            {
                tools.Offsets[tools.Offsets.IndexOf(existing)] = tool;
            }
        }
    }
}
