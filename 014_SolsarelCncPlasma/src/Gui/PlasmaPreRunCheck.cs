/*
 * Builds a lazy list of plasma-specific pre-run issues for an NC program. A null program or one
 * without plasma yields nothing. Otherwise the torch breakaway input is inspected first. The
 * consumable selection is then judged against whether the program itself uses plasma technology
 * values. That use is detected from plasma entries in the post metadata, or by a case-insensitive
 * text scan of the main file and subroutine files for a fixed set of HAL parameter references.
 */
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core;
using Solsarel.Tech.Plasma;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Plasma.Gui
{
    public class PlasmaPreRunCheck : IPreRunCheck
    {
        public PlasmaPreRunCheck(IPlasmaTechSelectionProvider consumableProvider, IMachineInputOverridable<bool> torchBreak)
        {
            consumableProvider_ = consumableProvider ?? throw new System.ArgumentNullException(nameof(consumableProvider));
            // The breakaway input is optional; when it is null, every breakaway issue is skipped.
            torchBreak_ = torchBreak;
        }

        /// <summary>
        /// Because this is an iterator, the inputs are read when the caller enumerates the result,
        /// not when Check is called.
        /// </summary>
        public IEnumerable<PreRunIssue> Check(NcProgram program)
        {
            if (program == null || !program.ProgramHasPlasma)
                yield break;

            if (torchBreak_ != null)
            {
                // An active breakaway is a blocking issue. The override is only reported while the
                // input is inactive, so at most one torch issue is produced.
                if (torchBreak_.Value)
                {
                    yield return new PreRunIssue(
                        Description: "Torch breakaway is active",
                        Advice: "Reset the torch before running.");
                }
                else if (torchBreak_.OverrideActive)
                {
                    // A warning the user may override; its action clears the breakaway override.
                    yield return new PreRunIssue(
                        Description: "Torch breakaway is overridden",
                        Advice: string.Empty,
                        IsWarning: true,
                        IsOverridable: true,
                        OverrideAction: () => torchBreak_.SetOverride(false));
                }
            }

            bool techValuesRequested = ProgramRequestsPlasmaTechValues(program);
            // A selection only counts when a cut setting exists with a feed above 0.01, so a feed
            // of 0 or exactly 0.01 counts as not selected.
            bool techValuesSelected = consumableProvider_.TechSelection != null &&
                consumableProvider_.TechSelection.ActiveCutSetting != null &&
                consumableProvider_.TechSelection.ActiveCutSetting.CutFeed > 0.01;

            // A missing selection is an error when the program reads technology values and only a
            // warning otherwise. A valid selection produces no issue either way.
            if (!techValuesSelected && techValuesRequested)
            {
                yield return new PreRunIssue(
                    Description: "Program consumables not selected",
                    Advice: "Select a cut setting matching the program consumables.");
            }
            else if (!techValuesSelected)
            {
                yield return new PreRunIssue(
                    Description: "No consumables selected",
                    Advice: "Select plasma settings or continue without them.",
                    IsWarning: true);
            }
        }

        static bool ProgramRequestsPlasmaTechValues(NcProgram program)
        {
            // Any one of three sources is enough. The null-conditional chains turn missing
            // metadata, a missing main file or missing subroutines into false.
            return (program?.PostMetaData?.MetaData?.OfType<PlasmaEntryReference>().Any() == true) ||
                FileReferencesPlasmaTechValues(program?.InterpMainFile) ||
                (program?.SubroutineFiles?.Any(FileReferencesPlasmaTechValues) ?? false);
        }

        static bool FileReferencesPlasmaTechValues(AliasedNcFile file)
        {
            string[] lines = file?.File?.RawContents;
            if (lines == null)
                return false;

            return lines.Any(LineReferencesPlasmaTechValues);
        }

        static bool LineReferencesPlasmaTechValues(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return false;

            // Plain substring match ignoring case, so a line such as "F#<_HAL[CUT-FEED]>" matches
            // "_hal[cut-feed]".
            return plasmaTechHalReferences_.Any(x => line.IndexOf(x, System.StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static readonly string[] plasmaTechHalReferences_ = new string[]
        {
            "_hal[cut-voltage]",
            "_hal[cut-feed]",
            "_hal[cut-height]",
            "_hal[pierce-height]",
            "_hal[pierce-delay]",
            "_hal[rapid-height]",
            "_hal[probe-r-plane]",
            "_hal[pos-slope]",
            "_hal[edge-bound]",
            "_hal[samp-slope]",
            "_hal[mat-top]",
            "_hal[thc-zvlim]"
        };

        private readonly IPlasmaTechSelectionProvider consumableProvider_;
        private readonly IMachineInputOverridable<bool> torchBreak_;
    }
}
