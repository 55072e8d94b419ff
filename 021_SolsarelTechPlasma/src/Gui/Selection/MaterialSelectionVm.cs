/*
 * Keeps a material picker and a thickness picker in step with an IPlasmaTechSelectionController.
 * On activation, DuringActivated first fills the two properties from the controller's
 * TechSelection through InitVms. It then installs three watchers: two send non-null user picks to
 * SelectMaterial or SelectThickness, and one copies the controller's active material and thickness
 * back into the properties. Both activation steps are virtual, so a derived vm can extend the same
 * flow.
 */
using System;
using System.Reactive.Disposables;
using DynamicData;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class MaterialSelectionVm : PlasmaTechSelectionVmBase
    {
        private Material selectedMaterial_;
        private MaterialThicknessWrapper selectedThickness_;

        /// <summary>
        /// Protected so derived vms can reach the controller. Both option lists are read through it
        /// without copying.
        /// </summary>
        protected IPlasmaTechSelectionController ConsumableControl { get; }

        public string MaterialGroupTitle { get; }
        public string MaterialTypeTitle { get; }
        public string ThicknessTitle { get; }

        public IObservableList<Material> AvailableMaterials => ConsumableControl.AvailableMaterials;

        public Material SelectedMaterial
        {
            get => selectedMaterial_;
            set => this.RaiseAndSetIfChanged(ref selectedMaterial_, value);
        }

        public IObservableList<MaterialThicknessWrapper> AvailableThicknesses => ConsumableControl.AvailableThicknesses;

        public MaterialThicknessWrapper SelectedThickness
        {
            get => selectedThickness_;
            set => this.RaiseAndSetIfChanged(ref selectedThickness_, value);
        }

        public MaterialSelectionVm(PlasmaTechSelectionVmCommonServices commonServices,
            IPlasmaTechSelectionController consumableControl)
            : base(commonServices)
        {
            ConsumableControl = consumableControl ?? throw new ArgumentNullException(nameof(consumableControl));

            MaterialGroupTitle = Translator.Translate("Material");
            // The group and type titles both translate "Material", so the two labels read the
            // same.
            MaterialTypeTitle = Translator.Translate("Material");
            ThicknessTitle = Translator.Translate("Thickness");

            // Passes the virtual method, so an override runs in its place. An override that skips
            // the base call leaves the vm with no watchers and no initial selection.
            this.WhenActivated(DuringActivated);
        }

        // put everything in this method so derived vms can reuse it
        protected virtual void DuringActivated(CompositeDisposable disposables)
        {
            // init vms
            InitVms();

            // material selection
            this.WatchVmValue(SchedulerProvider, x => x.SelectedMaterial, mat =>
            {
                // dont accept null
                if (mat == null)
                {
                    return;
                }

                // check for redundant selection
                var sel = ConsumableControl.TechSelection;
                // Stops the value that the mirror watcher just copied in from being sent back to
                // SelectMaterial. Without this check, each controller change would echo back as a
                // new selection.
                if (sel?.ActiveMaterial == mat)
                {
                    return;
                }

                // select new material
                ConsumableControl.SelectMaterial(mat);
            }, disposables, 1);

            // thickness selection
            this.WatchVmValue(SchedulerProvider, x => x.SelectedThickness, thick =>
            {
                // dont accept null
                if (thick == null)
                {
                    return;
                }

                // check for redundant selection
                var sel = ConsumableControl.TechSelection;
                if (sel?.ActiveThickness == thick)
                {
                    return;
                }

                // select new thickness
                ConsumableControl.SelectThickness(thick);
            }, disposables, 1);

            // overall selection watcher
            this.WatchVmValue(SchedulerProvider, x => x.ConsumableControl.TechSelection, sel =>
            {
                // check for nulls
                if (sel == null)
                {
                    // A null selection clears both pickers. The pick watchers drop null, so this
                    // clear is not sent to the controller.
                    SelectedMaterial = null;
                    SelectedThickness = null;
                    return;
                }

                // check for change
                if (SelectedMaterial != sel.ActiveMaterial)
                {
                    // Assigned only on change, to avoid extra notifications. A null ActiveMaterial
                    // clears the picker here, even though a user pick of null is ignored.
                    SelectedMaterial = sel.ActiveMaterial;
                }

                // check for change
                if (SelectedThickness != sel.ActiveThickness)
                {
                    SelectedThickness = sel.ActiveThickness;
                }
            }, disposables, 1);
        }

        /// <summary>
        /// Copies only the non-null parts, so a previously held value survives when the controller
        /// has nothing for it. It is virtual so derived vms can fill extra fields.
        /// </summary>
        protected virtual void InitVms()
        {
            // check for existing selection
            var sel = ConsumableControl.TechSelection;
            if (sel != null)
            {
                // just pass the materials
                if (sel.ActiveMaterial != null)
                {
                    SelectedMaterial = sel.ActiveMaterial;
                }

                // just pass the thickness
                if (sel.ActiveThickness != null)
                {
                    SelectedThickness = sel.ActiveThickness;
                }
            }
        }
    }
}
