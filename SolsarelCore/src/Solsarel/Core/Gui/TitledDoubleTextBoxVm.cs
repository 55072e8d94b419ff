/*
 * Pairs a title and units with a DoubleTextBoxVm and forwards the value, format and variance calls
 * to it; UnitizedPositionVm uses one of these for each axis.
 */
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A titled double text box: the title, the units shown beside it, and the input itself
    /// (UserInput), whose committed Value the editors watch.
    /// </summary>
    public class TitledDoubleTextBoxVm : VmBase
    {
        private string displayUnits_;

        public TitledDoubleTextBoxVm(string title, ISchedulerProvider schedulerProvider, ITranslationProvider translator,
                                     double minValue = double.MinValue, double maxValue = double.MaxValue)
            : base(schedulerProvider, translator)
        {
            Title = title;
            // The default limits span the whole double range, so the box is unbounded unless a
            // caller narrows them.
            UserInput = new DoubleTextBoxVm(schedulerProvider, translator) { MinValue = minValue, MaxValue = maxValue };
        }

        public DoubleTextBoxVm UserInput { get; }

        public string DisplayUnits
        {
            get => displayUnits_;
            // The setter is private, so SetDisplayUnits is the only way in; a change is raised
            // only when the text differs.
            private set => this.RaiseAndSetIfChanged(ref displayUnits_, value);
        }

        public double ScaledVariance => UserInput.ScaledVariance;

        /// <summary>
        /// This goes through the inner box, whose Value is what watchers such as UnitizedPositionVm
        /// react to.
        /// </summary>
        public void SetValue(double value) => UserInput.SetValue(value);

        public void SetValueFormat(string format, int precision) => UserInput.SetValueFormat(format, precision);

        public void SetValueFormat(string format) => UserInput.SetValueFormat(format);

        public void SetDisplayUnits(string units)
        {
            DisplayUnits = units;
        }
    }
}
