/*
 * Presents one BackgroundTask to the view. The name is translated once at construction, the
 * progress is followed as it changes and delivered on the dispatcher scheduler, and a command
 * cancels the task.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Tasks.Gui
{
    /// <summary>
    /// One running background task: its name, progress (0..100) and the command that cancels it
    /// when the task allows.
    /// </summary>
    public class BackgroundTaskVm : VmBase
    {
        private readonly ObservableAsPropertyHelper<int> progress_;

        public BackgroundTaskVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, BackgroundTask task)
            : base(schedulerProvider, translator)
        {
            Task = task ?? throw new ArgumentNullException(nameof(task));
            TaskName = Translator.Translate(task.TaskName);
            // Starts from the task's current progress so the view has a value before the first
            // change arrives; changes raised by Report on worker threads reach the property on the
            // dispatcher.
            progress_ = task.WhenAnyValue(x => x.Progress)
                .ObserveOn(schedulerProvider.Dispatcher)
                .ToProperty(this, x => x.Progress, task.Progress);
            // CanCancel never changes, so a single-value observable is enough for the command's
            // can-execute.
            CancelTaskCommand = ReactiveCommand.Create(() => Task.Cancel(), Observable.Return(task.CanCancel));
        }

        public BackgroundTask Task { get; }

        public string TaskName { get; }

        public int Progress => progress_.Value;

        public ReactiveCommand<Unit, Unit> CancelTaskCommand { get; }
    }
}
