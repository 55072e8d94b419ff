/*
 * Defines a menu entry that labels a boolean machine output as locked or unlocked, and its view
 * model, whose Execute command flips that output. The view model forwards the entry's property
 * changes and raises IsLockedOut whenever the output value changes, both on the dispatcher.
 */
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Plasma.Gui
{
  public class ThcLockoutMenuEntry : BitIoMenuEntryBase
  {
    #region Properties
    public IMachineOutput<bool> Output { get; }
    #endregion

    #region Construction and Destruction

    public ThcLockoutMenuEntry(ISchedulerProvider schedulerProvider,
                               IMachineOutput<bool> output) :
      base(schedulerProvider)
    {
      Output = output ?? throw new ArgumentNullException(nameof(output));

      Output.ValueObs.ObserveOn(SchedulerProvider.Dispatcher).Subscribe(ApplyState).DisposeWith(Cleanup);

      // Applied once with the current value, so the title and tooltip are set without waiting for
      // ValueObs to emit.
      ApplyState(Output.Value);
    }

    private void ApplyState(bool isLockedOut)
    {
      Title = isLockedOut ? "Locked" : "Unlocked";
      Tooltip = isLockedOut ? "THC locked out" : "THC lockout off";
    }

    #endregion
  }

  public class ThcLockoutMenuEntryVm : MenuEntryVmBase
  {
    #region Properties

    private ThcLockoutMenuEntry MenuOutput => MenuEntry as ThcLockoutMenuEntry;
    public IMachineOutput<bool> Output => MenuOutput.Output;
    /// <summary>
    /// Computed from the output on each read, so it depends on the explicit notification raised in
    /// the activation block.
    /// </summary>
    public bool IsLockedOut => Output.Value;
    public bool HighlightWhenTrue => MenuOutput.HighlightWhenTrue;

    public ReactiveCommand<Unit, Unit> Execute { get; }

    #endregion

    #region Construction and Destruction

    public ThcLockoutMenuEntryVm(ISchedulerProvider schedulerProvider,
                                 ITranslationProvider translator,
                                 ThcLockoutMenuEntry menuEntry) :
      base(schedulerProvider,
           translator,
           menuEntry)
    {
      // Toggles by writing the inverse of the value read at execution time. The command can run
      // only while Output.EnabledObs reports true.
      Execute = ReactiveCommand.Create(() => Output.SetValue(!Output.Value), Output.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

      this.WhenActivated(disposables =>
      {
        var ownedDispatcher = SchedulerProvider.Dispatcher;

        Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
            h => MenuEntry.PropertyChanged += h,
            h => MenuEntry.PropertyChanged -= h).
            ObserveOn(ownedDispatcher).
            Subscribe(args =>
            {
              // As in the edge lockout view model, null or empty names are not forwarded.
              if (!string.IsNullOrEmpty(args.EventArgs?.PropertyName))
              {
                this.RaisePropertyChanged(args.EventArgs?.PropertyName);
              }
            }).DisposeWith(disposables);

        // Needed because IsLockedOut has no backing field, and the entry's own PropertyChanged
        // events do not carry its name.
        Output.ValueObs.
               ObserveOn(SchedulerProvider.Dispatcher).
               Subscribe(_ => this.RaisePropertyChanged(nameof(IsLockedOut))).
               DisposeWith(disposables);
      });
    }

    #endregion
  }
}
