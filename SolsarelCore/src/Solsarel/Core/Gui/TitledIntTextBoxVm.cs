/*
 * Pairs a title and units with an IntInputTextBoxVm, the integer counterpart of the titled double
 * box, but without the format or variance calls.
 */
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A titled integer text box: the title, the units shown beside it, and the input itself
    /// (UserInput).
    /// </summary>
    public class TitledIntTextBoxVm : VmBase
    {
        private string displayUnits_;

        public TitledIntTextBoxVm(string title, ISchedulerProvider schedulerProvider, ITranslationProvider translator,
                                  int minValue = int.MinValue, int maxValue = int.MaxValue)
            : base(schedulerProvider, translator)
        {
            Title = title;
            // The default limits cover the whole int range, so only a caller's narrower bounds
            // restrict the input.
            UserInput = new IntInputTextBoxVm(schedulerProvider, translator) { MinValue = minValue, MaxValue = maxValue };
        }

        public IntInputTextBoxVm UserInput { get; }

        public string DisplayUnits
        {
            get => displayUnits_;
            private set => this.RaiseAndSetIfChanged(ref displayUnits_, value);
        }

        public void SetValue(int value) => UserInput.SetValue(value);

        /// <summary>
        /// This is the only way to change DisplayUnits; setting the same text raises nothing.
        /// </summary>
        public void SetDisplayUnits(string units)
        {
            DisplayUnits = units;
        }
    }
}
