/*
 * A bare titled value for views; each setter raises a change only for a new value.
 * OptionalEditableVm uses a TitledValueVm<bool> as its on/off switch and watches its Value.
 */
using ReactiveUI;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A titled value the view edits directly (text, check box, selection).
    /// </summary>
    public class TitledValueVm<T> : ReactiveObject
    {
        private string title_;
        private T value_;
        private bool isReadonly_;

        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        public T Value
        {
            get => value_;
            set => this.RaiseAndSetIfChanged(ref value_, value);
        }

        /// <summary>
        /// This is only a flag for the view; code can still set Value.
        /// </summary>
        public bool IsReadonly
        {
            get => isReadonly_;
            set => this.RaiseAndSetIfChanged(ref isReadonly_, value);
        }
    }
}
