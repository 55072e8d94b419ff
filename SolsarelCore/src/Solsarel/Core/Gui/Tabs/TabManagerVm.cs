/*
 * Keeps a list of tabs and, apart from it, the active tab; callers can observe the list, but only
 * AddTabVm changes it.
 */
using System;
using DynamicData;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui.Tabs
{
    /// <summary>
    /// Holds tabs and the active one. Adding a tab does not activate it.
    /// </summary>
    public class TabManagerVm : VmBase
    {
        private readonly SourceList<TabVm> tabVms_ = new SourceList<TabVm>();
        private TabVm activeTabVm_;

        public TabManagerVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
        }

        public IObservableList<TabVm> TabVms => tabVms_;

        public TabVm ActiveTabVm
        {
            get => activeTabVm_;
            set => this.RaiseAndSetIfChanged(ref activeTabVm_, value);
        }

        public void AddTabVm(TabVm tab)
        {
            if (tab == null) { throw new ArgumentNullException(nameof(tab)); }
            // A tab already in the list is added again, and the active tab is left as it is.
            tabVms_.Add(tab);
        }
    }
}
