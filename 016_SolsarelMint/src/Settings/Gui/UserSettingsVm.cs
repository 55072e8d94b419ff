/*
 * Edits the user preferences for linear unit and default workspace. The constructor fills the
 * choice lists, and each activation loads the current choices from the culture settings. It then
 * watches both values and writes a changed choice back to the settings and, for the unit, to the
 * unit provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

using ReactiveUI;
using DynamicData;

using Solsarel.Core;
using Solsarel.Core.Reactive;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;

using Solsarel.Cnc.Workspaces;

namespace Solsarel.Mint.Settings.Gui {
    public class UserSettingsVm : VmBase, ISettingsVm {
        private readonly IUnitDetailProvider unitProvider_;
        private readonly CultureSettings settings_;

        /// <summary>
        /// Holds exactly two choices: the units found by the abbreviations "in" and "mm".
        /// </summary>
        public List<UnitDetail> AvailableLinearUnits { get; private set; } = new List<UnitDetail>();
        public TitledValueVm<UnitDetail> LinearUnitsVm { get; }

        public List<IDefaultWorkspace> AvailableWorkspaces = new List<IDefaultWorkspace>();
        public TitledValueVm<IDefaultWorkspace> DefaultWorkspaceTypeVm { get; }

        public UserSettingsVm(ISchedulerProvider schedulerProvider,
                              ITranslationProvider translator,
                              IUnitDetailProvider unitDetailProvider,
                              CultureSettings settings,
                              IEnumerable<IDefaultWorkspace> defaultWorkspaces) : base(schedulerProvider, translator) {

            unitProvider_ = unitDetailProvider ?? throw new ArgumentNullException(nameof(unitDetailProvider));
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            Title = Translator.Translate("User Preferences");

            LinearUnitsVm = new TitledValueVm<UnitDetail>() { Title = Translator.Translate("Linear Units") };
            AvailableLinearUnits.Add(unitProvider_.GetUnitByAbbreviation("in"));
            AvailableLinearUnits.Add(unitProvider_.GetUnitByAbbreviation("mm"));

            DefaultWorkspaceTypeVm = new TitledValueVm<IDefaultWorkspace>() { Title = Translator.Translate("Default Workspace") };
            // A null workspace sequence leaves the list empty, so no default workspace can be
            // picked.
            if (defaultWorkspaces != null) {
                foreach(var space in defaultWorkspaces) {
                    AvailableWorkspaces.Add(space);
                }
            }

            this.WhenActivated((CompositeDisposable disposables) => {
                // push settings after load to ensure it doesnt get buffered
                LinearUnitsVm.Value = unitProvider_.GetUnitByAbbreviation(settings_.UserLengthUnit);

                // FirstOrDefault gives null when no title matches the stored type under
                // CompareLowerNoWhitespace, which leaves the selection empty.
                DefaultWorkspaceTypeVm.Value = AvailableWorkspaces.FirstOrDefault(x => x.Title.CompareLowerNoWhitespace(settings_.DefaultWorkspaceType));

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.LinearUnitsVm.Value,
                    (unit) => {
                        // A unit is applied only when it differs from the provider's current user
                        // length unit. Reloading the stored unit at activation therefore writes
                        // nothing back, for example "mm" while the user unit is already that same
                        // unit.
                        if (unit != unitProvider_.GetUserUnit(UnitDetailType.Length)) {
                            unitProvider_.AssignUserUnit(UnitDetailType.Length, unit);
                            settings_.UserLengthUnit = unit.Abbreviation;
                        }
                    },
                    disposables);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.DefaultWorkspaceTypeVm.Value,
                    (workspace) => {
                        // Nulls and titles that already match the stored type are skipped, so the
                        // stored string stays as it is when the activation load sets the value.
                        if(workspace != null &&
                           !workspace.Title.CompareLowerNoWhitespace(settings_.DefaultWorkspaceType)) {

                            settings_.DefaultWorkspaceType = workspace.Title;
                        }
                    },
                    disposables);
            }); //WhenActivated
        }
    }
}
