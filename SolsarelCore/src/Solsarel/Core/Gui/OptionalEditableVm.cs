using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Wraps an editor whose model is optional. Model is the inner editor's model while
    /// HasEditableVm is on and null while it is off; AssignModel(null) switches it off and any
    /// other model switches it on and hands the model to the inner editor.
    /// </summary>
    public class OptionalEditableVm<T> : VmBase, IOptionalEditableVm
    {
        private T model_;

        public OptionalEditableVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
                                  EditableVmBase<T> editableVm, string title)
            : base(schedulerProvider, translator)
        {
            EditableVm = editableVm ?? throw new ArgumentNullException(nameof(editableVm));
            Title = title;
            HasEditableVm = new TitledValueVm<bool> { Title = title, Value = false };

            // Both the switch and the inner model decide Model, at once on this thread so that
            // a reader sees the new value right after a change.
            HasEditableVm.WhenAnyValue(x => x.Value)
                .CombineLatest(EditableVm.WhenAnyValue(x => x.Model), (has, model) => has ? model : default(T))
                .Subscribe(model => Model = model);
        }

        public TitledValueVm<bool> HasEditableVm { get; }

        public EditableVmBase<T> EditableVm { get; }

        public object EditableVmObject => EditableVm;

        public T Model
        {
            get => model_;
            private set
            {
                if (EqualityComparer<T>.Default.Equals(model_, value)) { return; }
                model_ = value;
                this.RaisePropertyChanged(nameof(Model));
            }
        }

        public void AssignModel(T model)
        {
            if (model == null)
            {
                HasEditableVm.Value = false;
                return;
            }

            EditableVm.AssignModel(model);
            HasEditableVm.Value = true;
        }
    }
}
