/*
 * Keeps the display's current selection as a ReactiveUI property and republishes every change
 * through an observable that commands can subscribe to.
 */
namespace Solsarel.Cnc.Interp.Gui
{
    using System;
    using ReactiveUI;
    using Solsarel.Core.Reactive;

    /// <summary>
    /// Shares the NC display's user selection with the commands that act on it.
    /// </summary>
    public class NcUserInteractionService : ReactiveObject, INcDisplayUserSelectionProvider
    {
        private NcSelection userNcSelection_;

        public NcUserInteractionService(ISchedulerProvider schedulerProvider)
        {
            this.SchedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            // WhenAnyValue emits the current selection, which may be null, to each new subscriber,
            // and then every later change.
            this.UserNcSelectionObs = this.WhenAnyValue(x => x.UserNcSelection);
        }

        public ISchedulerProvider SchedulerProvider { get; }

        public NcSelection UserNcSelection
        {
            get => this.userNcSelection_;
            // Assigning the same selection again notifies no one.
            set => this.RaiseAndSetIfChanged(ref this.userNcSelection_, value);
        }

        public IObservable<NcSelection> UserNcSelectionObs { get; }
    }
}
