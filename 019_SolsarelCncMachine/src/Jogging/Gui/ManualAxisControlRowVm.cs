/*
 * Presents one machine axis as a row of manual controls: jog buttons, a zero button and the labels
 * for their keyboard shortcuts. Jogging is handed to a MouseAxisJogVm built in the constructor,
 * and that object's command availability is copied into bindable flags on the dispatcher. The zero
 * command sends a work offset command for this axis only, and it is enabled by the MDI handler's
 * enabled stream. Shortcut labels come from a KeyMap, applied at construction and again each time
 * UpdateShortcutKeys is called. Dispose releases the subscriptions, the zero command and the jog
 * view model.
 */
namespace Solsarel.Cnc.Machine.Jogging.Gui;

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using ReactiveUI;

public class ManualAxisControlRowVm : ReactiveObject, IDisposable
{
   /// <summary>
   /// Owned by this row: it is created in the constructor and disposed together with the row.
   /// </summary>
   private readonly MouseAxisJogVm jogVm_;
   /// <summary>
   /// Queried at the moment zero runs, so the offset selected at that time is the one changed; a
   /// null result cancels the zero.
   /// </summary>
   private readonly Func<WorkOffset?> getSelectedWorkOffset_;
   private readonly Func<string?> getSelectedAttachmentName_;
   private readonly IWorkOffsetController workOffsetController_;
   private readonly AttachmentController attachmentController_;
   /// <summary>
   /// Holds both CanExecute subscriptions and ZeroCommand, so a single Dispose call ends all of
   /// them together.
   /// </summary>
   private readonly CompositeDisposable cleanup_ = new();
   private bool disposed_;
   private int negativeShortcutKeyCode_;
   private int positiveShortcutKeyCode_;
   private KeyChord zeroShortcutChord_ = KeyChord.Empty;
   private bool negativeJogEnabled_;
   private bool positiveJogEnabled_;

   public int AxisIndex => jogVm_.AxisIndex;

   /// <summary>
   /// Upper-cased so the titles and the command-key lookup use one form; an axis coordinate "x"
   /// gives the titles "X-", "X+" and "X0".
   /// </summary>
   public string AxisCoordinate => jogVm_.AxisCoordinate.ToUpperInvariant();

   public string NegativeTitle => $"{AxisCoordinate}-";

   public string PositiveTitle => $"{AxisCoordinate}+";

   public string ZeroTitle => $"{AxisCoordinate}0";

   public ReactiveCommand<Unit, Unit> JogNegativeCommand => jogVm_.JogNegativeCommand;

   public ReactiveCommand<Unit, Unit> JogPositiveCommand => jogVm_.JogPositiveCommand;

   public ReactiveCommand<Unit, Unit> JogStopCommand => jogVm_.JogStopCommand;

   public ReactiveCommand<Unit, Unit> ZeroCommand { get; }

   public int NegativeShortcutKeyCode
   {
      get => negativeShortcutKeyCode_;
      private set
      {
         this.RaiseAndSetIfChanged(ref negativeShortcutKeyCode_, value);
         // HasNegativeShortcut is raised on every set, even when RaiseAndSetIfChanged found the
         // value unchanged.
         this.RaisePropertyChanged(nameof(HasNegativeShortcut));
      }
   }

   /// <summary>
   /// Zero stands for no key, so any code above zero counts as a shortcut.
   /// </summary>
   public bool HasNegativeShortcut => NegativeShortcutKeyCode > 0;

   public int PositiveShortcutKeyCode
   {
      get => positiveShortcutKeyCode_;
      private set
      {
         this.RaiseAndSetIfChanged(ref positiveShortcutKeyCode_, value);
         this.RaisePropertyChanged(nameof(HasPositiveShortcut));
      }
   }

   public bool HasPositiveShortcut => PositiveShortcutKeyCode > 0;

   public KeyChord ZeroShortcutChord
   {
      get => zeroShortcutChord_;
      private set
      {
         // A null chord is stored as KeyChord.Empty, so HasZeroShortcut never reads null.
         this.RaiseAndSetIfChanged(ref zeroShortcutChord_, value ?? KeyChord.Empty);
         this.RaisePropertyChanged(nameof(HasZeroShortcut));
      }
   }

   public bool HasZeroShortcut => !ZeroShortcutChord.IsEmpty;

   public bool NegativeJogEnabled
   {
      get => negativeJogEnabled_;
      private set => this.RaiseAndSetIfChanged(ref negativeJogEnabled_, value);
   }

   public bool PositiveJogEnabled
   {
      get => positiveJogEnabled_;
      private set => this.RaiseAndSetIfChanged(ref positiveJogEnabled_, value);
   }

   /// <summary>
   /// No value is kept here; reads and writes go straight to the jog view model.
   /// </summary>
   public double ActiveFeedPercentage
   {
      get => jogVm_.ActiveFeedPercentage;
      set => jogVm_.ActiveFeedPercentage = value;
   }

   public ManualAxisControlRowVm(
      ISchedulerProvider schedulerProvider,
      AxisJogController axis,
      Func<WorkOffset?> getSelectedWorkOffset,
      Func<string?> getSelectedAttachmentName,
      IWorkOffsetController workOffsetController,
      AttachmentController attachmentController,
      ICommandHandler<MachineMdiCommand> mdiCommand,
      KeyMap? keyMap = null)
   {
      // mdiCommand and schedulerProvider are used only during construction, so they are checked
      // but not stored.
      if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
      if (mdiCommand == null) throw new ArgumentNullException(nameof(mdiCommand));
      getSelectedWorkOffset_ = getSelectedWorkOffset ?? throw new ArgumentNullException(nameof(getSelectedWorkOffset));
      getSelectedAttachmentName_ =
         getSelectedAttachmentName ?? throw new ArgumentNullException(nameof(getSelectedAttachmentName));
      workOffsetController_ =
         workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
      attachmentController_ = attachmentController ?? throw new ArgumentNullException(nameof(attachmentController));
      jogVm_ = new MouseAxisJogVm(axis, schedulerProvider);

      // CanExecute is moved onto the dispatcher before it sets the bound flag, so the view sees
      // each change on its own thread.
      JogNegativeCommand.CanExecute
         .ObserveOn(schedulerProvider.Dispatcher)
         .Subscribe(enabled => NegativeJogEnabled = enabled)
         .DisposeWith(cleanup_);
      JogPositiveCommand.CanExecute
         .ObserveOn(schedulerProvider.Dispatcher)
         .Subscribe(enabled => PositiveJogEnabled = enabled)
         .DisposeWith(cleanup_);

      // Zeroing is enabled only while the MDI handler reports enabled; its stream is observed on
      // the dispatcher, like the jog flags.
      ZeroCommand = ReactiveCommand.Create(
         ZeroActiveWorkOffsetAxis,
         mdiCommand.EnabledObs.ObserveOn(schedulerProvider.Dispatcher));
      cleanup_.Add(ZeroCommand);
      // Runs last, after jogVm_ exists, because both lookups depend on AxisIndex and
      // AxisCoordinate read through it.
      UpdateShortcutKeys(keyMap);
   }

   /// <summary>
   /// Can be called again when the key map changes. A null map, or a map with no entry for this
   /// axis, clears all three shortcuts. If several entries match, the first one is used.
   /// </summary>
   public void UpdateShortcutKeys(KeyMap? keyMap)
   {
      var jogKeys = keyMap?.Keys.FirstOrDefault(x => x.AxisIndex == AxisIndex);
      NegativeShortcutKeyCode = jogKeys?.NegativeKeyCode ?? 0;
      PositiveShortcutKeyCode = jogKeys?.PositiveKeyCode ?? 0;

      // The command ID is built from the upper-cased coordinate and compared ordinally, so the
      // case must match exactly.
      var commandKey = keyMap?.CommandKeys.FirstOrDefault(x =>
         string.Equals(
            x.CommandId,
            MachineKeyCommandIds.WorkOffsetSetAxis(AxisCoordinate),
            StringComparison.Ordinal));
      ZeroShortcutChord = commandKey?.Chord ?? KeyChord.Empty;
   }

   private void ZeroActiveWorkOffsetAxis()
   {
      var workOffset = getSelectedWorkOffset_();
      if (workOffset == null)
      {
         return;
      }

      // Sets one bit per axis index: AxisIndex 2 gives 1 << 2 = 4, a flags value with only bit 2
      // set, so only this axis is affected.
      var axis = (AxisPresenceFlags)(1 << AxisIndex);
      // The reference tool is resolved from the attachment selected at the time of the call, and
      // that name may be null.
      var referenceTool = ManualMachineControlPanelVm.GetReferenceTool(
         attachmentController_,
         getSelectedAttachmentName_());
      workOffsetController_.Execute(new MachineWorkOffsetCommand(
         workOffset.Index,
         axis,
         referenceTool));
   }

   public void Dispose()
   {
      Dispose(true);
      GC.SuppressFinalize(this);
   }

   protected virtual void Dispose(bool disposing)
   {
      // Repeated calls return here, so the subscriptions and jogVm_ are disposed at most once.
      if (disposed_)
      {
         return;
      }

      if (disposing)
      {
         // The subscriptions to jogVm_'s commands are released before jogVm_ itself is disposed.
         cleanup_.Dispose();
         jogVm_.Dispose();
      }

      disposed_ = true;
   }
}
