using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A read-only check mark with a title (a pre-run check shown as passed or not).
    /// </summary>
    public class IconCheckBoxVm : VmBase
    {
        private bool isChecked_;

        public IconCheckBoxVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
        }

        public bool IsChecked
        {
            get => isChecked_;
            set => this.RaiseAndSetIfChanged(ref isChecked_, value);
        }
    }
}
