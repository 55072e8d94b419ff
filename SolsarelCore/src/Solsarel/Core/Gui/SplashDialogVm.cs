using System;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Tasks;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The splash window shown while the application starts: its image, the build version and
    /// the last status reported by the start's tasks.
    /// </summary>
    public class SplashDialogVm : VmBase
    {
        private readonly ObservableAsPropertyHelper<string> currentStatus_;

        public SplashDialogVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MultipleTaskHandler taskHandler)
            : base(schedulerProvider, translator)
        {
            if (taskHandler == null) { throw new ArgumentNullException(nameof(taskHandler)); }

            currentStatus_ = taskHandler.WhenAnyValue(x => x.CurrentStatus)
                .ObserveOn(schedulerProvider.Dispatcher)
                .ToProperty(this, x => x.CurrentStatus);
        }

        public string SplashImagePath { get; set; }

        public string BuildVersion { get; set; }

        public string CurrentStatus => currentStatus_.Value;
    }
}
