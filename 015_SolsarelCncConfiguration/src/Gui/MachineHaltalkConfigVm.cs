/*
 * Adapts a Haltalk config to the editable, hierarchical view model base. It holds no editable
 * fields of its own, and it reports no children.
 */
using System;
using System.Collections.ObjectModel;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineHaltalkConfigVm : MachineEditableVmBase<MachineHaltalkConfig>, IHierarchicalVm
    {
		private IHierarchicalVm selectedChild_;

        public string HierarchicalName 
        { 
            get
            {
                // The name shown in the hierarchy comes from the model's component title, and it
                // is null while no model is set.
                return Model?.ComponentConfigTitle;
            }
        }

        public ReadOnlyObservableCollection<IHierarchicalVm> Children
        {
            get 
            {
                // The node is a leaf: it always returns null, not an empty collection.
                return null;
            }
        }

        public IHierarchicalVm SelectedChild 
        {
            get
            {
                return selectedChild_;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref selectedChild_, value);
            }
        }

        public MachineHaltalkConfigVm(EditingVmCommonServices services) : base(services)
        {
            // A fresh config is assigned so that HierarchicalName has a title before any
            // AssignModel call.
            Model = new MachineHaltalkConfig();
        }

        public override void AssignModel(MachineHaltalkConfig model)
        {
            // A null model is rejected before the base class sees it.
            if(model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);
        }
    }
}
