using System;
using System.Reactive;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// An integer text box with up and down buttons that step Value by one within
    /// MinValue..MaxValue.
    /// </summary>
    public class IntInputUpDownTextBoxVm : IntInputTextBoxVm
    {
        public IntInputUpDownTextBoxVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
            Increment = ReactiveCommand.Create(() => { if (Value < MaxValue) { Value = Value + 1; } });
            Decrement = ReactiveCommand.Create(() => { if (Value > MinValue) { Value = Value - 1; } });
        }

        private int tickFrequency_ = 1;

        /// <summary>
        /// The step of the slider shown beside the box.
        /// </summary>
        public int TickFrequency
        {
            get => tickFrequency_;
            set => this.RaiseAndSetIfChanged(ref tickFrequency_, value);
        }

        public ReactiveCommand<Unit, Unit> Increment { get; }

        public ReactiveCommand<Unit, Unit> Decrement { get; }
    }
}
