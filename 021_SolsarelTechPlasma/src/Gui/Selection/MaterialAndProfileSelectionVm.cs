/*
 * Adds a material-profile choice to the material selection view model and keeps it in step with
 * the selection controller. InitVms copies the controller's current profile into SelectedProfile
 * when a tech selection exists. While activated, every change of SelectedProfile is watched and
 * passed to the controller via AssignMaterialProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class MaterialAndProfileSelectionVm : MaterialSelectionVm
    {
        public string MaterialProfileTypeTitle { get; } = "Профиль";

        private MaterialProfileType selectedProfile_;
        public MaterialProfileType SelectedProfile
        {
            get => selectedProfile_;
            // RaiseAndSetIfChanged notifies only when the value differs, and that notification is
            // what the watch in DuringActivated reacts to.
            set => this.RaiseAndSetIfChanged(ref selectedProfile_, value);
        }

        /// <summary>
        /// Each read builds a new list holding every enum value.
        /// </summary>
        public List<MaterialProfileType> MaterialProfileTypes => Enum.GetValues(typeof(MaterialProfileType)).Cast<MaterialProfileType>().ToList();


        public MaterialAndProfileSelectionVm(
                                         PlasmaTechSelectionVmCommonServices commonServices,
                                         IPlasmaTechSelectionController consumableControl) 
            : base(commonServices, consumableControl)
        {
        }

        protected override void DuringActivated(CompositeDisposable disposables)
        {
            base.DuringActivated(disposables);

            this.WatchVmValue(SchedulerProvider, x => x.SelectedProfile, profile =>
            {
                // The comparison skips values the controller already holds, such as the one copied
                // in by InitVms.
                if (profile != ConsumableControl.MaterialProfile)
                {
                    ConsumableControl.AssignMaterialProfile(profile);
                }
            }, disposables);

        }

        protected override void InitVms()
        {
            
            base.InitVms();

            // Without a tech selection, SelectedProfile is left unchanged.
            if (ConsumableControl.TechSelection != null)
            {
                SelectedProfile = ConsumableControl.MaterialProfile;
            }
            
        }

    }
 }
