/*
 * Holds one value of a radio group and whether its button is checked; Selected raises a change
 * only on a real change, which the group watches.
 */
using ReactiveUI;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// One button of a <see cref="RadioButtonGroupVm"/>.
    /// </summary>
    public class RadioButtonVm : ReactiveObject
    {
        private bool selected_;

        public RadioButtonVm(IDisplayableValue value)
        {
            Value = value;
        }

        public IDisplayableValue Value { get; }

        public string DisplayValue => Value?.DisplayValue;

        public bool Selected
        {
            get => selected_;
            set => this.RaiseAndSetIfChanged(ref selected_, value);
        }
    }
}
