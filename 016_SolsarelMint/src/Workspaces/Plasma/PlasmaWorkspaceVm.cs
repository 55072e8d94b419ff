/*
 * Gathers the plasma workspace's child view models, all supplied through the constructor, for the
 * view to bind, and offers one optional machine menu contribution set. Entering or leaving the
 * workspace's menu scope adds no entries; it refreshes spindle visibility from the machine
 * controls instead. The explicit IDefaultWorkspace title returns the translated title set in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Mint.Workspaces.Plasma
{
    public class PlasmaWorkspaceVm : VmBase, IHasMenuEntries, IHasMenuContributions, IDefaultWorkspace
    {
        // entry point workspaces
        public PlasmaThcControlVm   PlasmaThcVm   {get;}
        public PlasmaTorchControlVm PlasmaTorchVm {get;}

        public PlasmaWorkspaceTechSelectionVm PlasmaTechVm {get;}


        public MachineControlsVm           MachineControlsVm    {get;}
        public MachineAwareNcDisplayVm     NcDisplayVm          {get;}


        private readonly MenuContributionSet commonMachineMenuContributions_;

        /// <summary>
        /// Yields an empty sequence when no contribution set was supplied, and otherwise a
        /// one-element array holding it.
        /// </summary>
        public IEnumerable<MenuContributionSet> MenuContributionSets => commonMachineMenuContributions_ is null ? Array.Empty<MenuContributionSet>() : new []{commonMachineMenuContributions_};


        /// <summary>
        /// Arguments are stored as given, with no null checks, and the child view model properties
        /// cannot change after this.
        /// </summary>
        public PlasmaWorkspaceVm(ISchedulerProvider           schedulerProvider,
                                 ITranslationProvider         translator,
                                 MachineControlsVm                         machineControlsVm,
                                 PlasmaWorkspaceTechSelectionVm            plasmaTechVm,
                                 PlasmaThcControlVm                        plasmaThcVm,
                                 PlasmaTorchControlVm                      plasmaTorchVm,
                                 MachineAwareNcDisplayVm                   ncDisplayVm,
                                 MenuContributionSet                       commonMachineMenuContributions)
        : base(schedulerProvider, translator)
        {
            Title = translator.Translate("Plasma Cut");

            PlasmaTechVm   = plasmaTechVm;

            PlasmaThcVm    = plasmaThcVm;
            PlasmaTorchVm  = plasmaTorchVm;

            MachineControlsVm  = machineControlsVm;
            NcDisplayVm        = ncDisplayVm;

            commonMachineMenuContributions_ = commonMachineMenuContributions;
        }


        /// <summary>
        /// Leaves the menu scope untouched and only syncs the spindle widgets with HasSpindle. Each
        /// step is skipped when the object that owns it is null.
        /// </summary>
        public void AppendMenuEntries(WorkspaceMenuScope menuScope)
        {
            if (MachineControlsVm is not null)
            {
                if (MachineControlsVm.MachineOverrideVm is not null)
                {
                    MachineControlsVm.MachineOverrideVm.SpindleOverrideVm.IsVisible = MachineControlsVm.HasSpindle; // spindle could be lost between disconnects when changing machines
                }

                if (MachineControlsVm.ToolStatusVm is not null)
                {
                    MachineControlsVm.ToolStatusVm.ShowSpindleVm = MachineControlsVm.HasSpindle; // spindle could be lost between disconnects when changing machines
                }
            }
        }

        /// <summary>
        /// Only the override panel's spindle visibility is refreshed here; tool status keeps the
        /// value AppendMenuEntries last set.
        /// </summary>
        public void RemoveMenuEntries(WorkspaceMenuScope menuScope)
        {
            if (MachineControlsVm?.MachineOverrideVm is not null)
            {
                MachineControlsVm.MachineOverrideVm.SpindleOverrideVm.IsVisible = MachineControlsVm.HasSpindle;  // spindle could be lost between disconnects when changing machines
            }
        }


        /// <summary>
        /// Exposes the same translated title through the interface.
        /// </summary>
        string IDefaultWorkspace.Title => Title;
    }

}
