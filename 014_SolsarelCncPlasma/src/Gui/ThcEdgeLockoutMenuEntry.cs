/*
 * Defines a menu entry that shows an integer machine input as an on or off icon and tooltip. Its
 * view model re-raises the entry's property changes on the dispatcher, so views bound to the view
 * model see them.
 */
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Plasma.Gui
{
  public class ThcEdgeLockoutMenuEntry : BitIoMenuEntryBase
  {
    public IMachineInput<int> Input { get; }
    public ThcEdgeLockoutMenuEntry(ISchedulerProvider schedulerProvider,
                                   IMachineInput<int> input) :
      base(schedulerProvider)
    {
      Input = input ?? throw new ArgumentNullException(nameof(input));

      // The subscription belongs to the base class's Cleanup and delivers updates on the
      // dispatcher. Icon and tooltip change only when ValueObs emits.
      Input.ValueObs.ObserveOn(SchedulerProvider.Dispatcher).Subscribe(ApplyValue).DisposeWith(Cleanup);
    }
    private void ApplyValue(int val)
    {
      // Any positive value counts as true, and 0 or a negative value counts as false. For example,
      // 2 selects TrueIconKey and gives a tooltip ending "is True".
      var str = val > 0;
      IconKey = str ? TrueIconKey : FalseIconKey;
      Tooltip = $"{Title} is {str}";
    }
  }

  public class ThcEdgeLockoutMenuEntryVm : MenuEntryVmBase
  {
    #region Properties

    protected ThcEdgeLockoutMenuEntry MenuInput => MenuEntry as ThcEdgeLockoutMenuEntry;
    public IMachineInput<int> Input => MenuInput.Input;
    public bool HighlightWhenTrue => MenuInput.HighlightWhenTrue;
    #endregion
    #region Construction and Destruction

    public ThcEdgeLockoutMenuEntryVm(ISchedulerProvider schedulerProvider,
                                     ITranslationProvider translator,
                                     ThcEdgeLockoutMenuEntry menuEntry) :
      base(schedulerProvider,
           translator,
           menuEntry)
    {
      this.WhenActivated(disposables =>
      {
        var ownedDispatcher = SchedulerProvider.Dispatcher;

        Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
            h => MenuEntry.PropertyChanged += h,
            h => MenuEntry.PropertyChanged -= h).
            ObserveOn(ownedDispatcher).
            Subscribe(args =>
            {
              // Null or empty property names are dropped, so a notification meant for all
              // properties is not forwarded.
              if (!string.IsNullOrEmpty(args.EventArgs?.PropertyName))
              {
                this.RaisePropertyChanged(args.EventArgs?.PropertyName);
              }
            }).DisposeWith(disposables);
      });
    }
    #endregion
  }
}
