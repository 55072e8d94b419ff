/*
 * Presents an overridable boolean input as a menu entry whose command toggles the override on and
 * off. While the view is active, property changes on the underlying menu entry are raised again
 * from this view model on the dispatcher scheduler. Bindings to forwarded members such as Input
 * therefore refresh when the model changes.
 */
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.ComponentModel;

namespace Solsarel.Cnc.Machine.Io.Gui
{
    public class OverridableBitInputMenuEntryVm : MenuEntryVmBase
    {
        /// <summary>
        /// The as cast yields null for an entry of any other type.
        /// </summary>
        protected OverridableBitInputMenuEntry MenuInput => MenuEntry as OverridableBitInputMenuEntry;

        public IMachineInputOverridable<bool> Input => MenuInput.Input;

        public bool HighlightWhenTrue => MenuInput.HighlightWhenTrue;

        public ReactiveCommand<Unit, Unit> Execute { get; }

        public OverridableBitInputMenuEntryVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, OverridableBitInputMenuEntry menuEntry) :
            base(schedulerProvider, translator, menuEntry)
        {
            // Flips the current override state, turning an active override off and an inactive one
            // on; the command can always execute.
            Execute = ReactiveCommand.Create(() =>
            {
                MenuInput.Input.SetOverride(!MenuInput.Input.OverrideActive);
            }, Observable.Return(true));

            this.WhenActivated(disposables => 
            {
                Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => MenuEntry.PropertyChanged += h,
                    h => MenuEntry.PropertyChanged -= h)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(args => 
                {
                    // Null or empty property names are dropped rather than forwarded, and
                    // DisposeWith ends the subscription when the view deactivates.
                    if (!string.IsNullOrEmpty(args.EventArgs?.PropertyName))
                    {
                        this.RaisePropertyChanged(args.EventArgs?.PropertyName);
                    }
                })
                .DisposeWith(disposables);
            });
        }
    }
}
