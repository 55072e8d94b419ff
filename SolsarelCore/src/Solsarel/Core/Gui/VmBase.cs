using System;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Base of the view models: a ReactiveUI object with activation, a title, and the schedulers
    /// and translator every view model observes on and translates with.
    /// </summary>
    public class VmBase : ReactiveObject, IActivatableViewModel
    {
        private string title_;

        public VmBase(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
        {
            SchedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            Translator = translator ?? throw new ArgumentNullException(nameof(translator));
        }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public ISchedulerProvider SchedulerProvider { get; }

        public ITranslationProvider Translator { get; }

        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        /// <summary>
        /// Activates the view model when no view does it (a view model shown inside another
        /// one's code, or used without a view).
        /// </summary>
        public void NonFrameworkActivate()
        {
            Activator.Activate();
        }

        public void NonFrameworkDeactivate()
        {
            Activator.Deactivate();
        }
    }
}
