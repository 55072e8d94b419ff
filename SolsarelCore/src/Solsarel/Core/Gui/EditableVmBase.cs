/*
 * Holds one model value for an editor, together with the shared editing services. Each change to
 * Model also notifies listeners of ModelObject, its object-typed twin, so anything bound through
 * IEditableVm sees every replacement. The untyped AssignModel casts its argument and forwards it
 * to the virtual typed one, so an override in a subclass applies to both paths.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using Solsarel.Core.Clipboard;
using Solsarel.Core.Units;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Base of the editors of an immutable model: each accepted edit replaces Model with a new
    /// instance; AssignModel sets it from outside (load, revert).
    /// </summary>
    public class EditableVmBase<T> : VmBase, IEditableVm
    {
        private T model_;

        public EditableVmBase(EditingVmCommonServices services)
            : base(services?.SchedulerProvider, services?.Translator)
        {
            // The base call reads services through ?., so passing null does not fail while the
            // base arguments are built; this line then throws ArgumentNullException for it.
            Services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public EditingVmCommonServices Services { get; }

        public IUnitDetailProvider UnitDetailProvider => Services.UnitDetailProvider;

        public IClipboardService Clipboard => Services.ClipboardService;

        public T Model
        {
            get => model_;
            set
            {
                // Uses the default equality of T, so assigning an equal value, or null over null,
                // returns without raising any notification.
                if (EqualityComparer<T>.Default.Equals(model_, value)) { return; }
                // Changing is raised for both names before the field is written and Changed after
                // it, so listeners on either name see the old value and then the new one.
                this.RaisePropertyChanging(nameof(Model));
                this.RaisePropertyChanging(nameof(ModelObject));
                model_ = value;
                this.RaisePropertyChanged(nameof(Model));
                this.RaisePropertyChanged(nameof(ModelObject));
            }
        }

        public object ModelObject => Model;

        public virtual void AssignModel(T model)
        {
            Model = model;
        }

        /// <summary>
        /// A model of another type throws InvalidCastException; for a value-type T, a null model
        /// throws NullReferenceException while unboxing.
        /// </summary>
        void IEditableVm.AssignModel(object model)
        {
            AssignModel((T)model);
        }
    }
}
