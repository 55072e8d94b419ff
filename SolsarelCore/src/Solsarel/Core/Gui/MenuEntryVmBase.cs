/*
 * Wraps an IMenuEntry for binding: Title is copied into this view model, while the other
 * properties read through to the entry. The entry's PropertyChanged events are moved to the
 * dispatcher and raised again here under the same names.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The view model of one menu entry: shows the entry's title, icon, tooltip and enabled state
    /// and follows their changes.
    /// </summary>
    public class MenuEntryVmBase : VmBase
    {
        public MenuEntryVmBase(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IMenuEntry menuEntry)
            : base(schedulerProvider, translator)
        {
            MenuEntry = menuEntry ?? throw new ArgumentNullException(nameof(menuEntry));
            // Title is copied rather than read through, so it must be copied again whenever the
            // entry reports a change to it.
            Title = menuEntry.Title;

            // ObserveOn moves the raised notifications to the dispatcher, whatever thread the
            // entry raised them on.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => menuEntry.PropertyChanged += h,
                    h => menuEntry.PropertyChanged -= h)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(args => OnEntryPropertyChanged(args.EventArgs.PropertyName));
        }

        public IMenuEntry MenuEntry { get; }

        public bool Enabled => MenuEntry.Enabled;

        public string IconKey => MenuEntry.IconKey;

        public string Tooltip => MenuEntry.Tooltip;

        public string TooltipDetails => MenuEntry.TooltipDetails;

        public double TitleMinWidth => MenuEntry.TitleMinWidth;

        private void OnEntryPropertyChanged(string propertyName)
        {
            // A null or empty name means all properties changed, so the title is copied again in
            // that case too.
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(IMenuEntry.Title))
            {
                Title = MenuEntry.Title;
            }

            // In the all-changed case each read-through property is raised by name.
            if (string.IsNullOrEmpty(propertyName))
            {
                this.RaisePropertyChanged(nameof(Enabled));
                this.RaisePropertyChanged(nameof(IconKey));
                this.RaisePropertyChanged(nameof(Tooltip));
                this.RaisePropertyChanged(nameof(TooltipDetails));
                this.RaisePropertyChanged(nameof(TitleMinWidth));
            }
            else if (propertyName != nameof(IMenuEntry.Title))
            {
                // Other names are passed on as they are; Title is left out because it was handled
                // above by copying.
                this.RaisePropertyChanged(propertyName);
            }
        }
    }
}
