/*
 * Bridges a hardware abort-cause latch, exposed through HAL pins, to alerts shown to the operator.
 * After Start arms the latch, every change of the Armed, Pending, Seq or Acked pins is moved onto
 * the dispatcher and runs Reconcile. Reconcile presents a newly latched sequence and writes its
 * number to Ack. It clears Ack again once the hardware echoes that number on Acked. Losing HALTalk
 * synchronization lowers Arm, drops any outstanding acknowledgement and re-arms when sync returns.
 * Bits of the pending mask map by index to configured causes, which appear as notifications or as
 * one combined dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Notifications;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;
using Serilog;
using Notification = Solsarel.Cnc.Machine.Notifications.Notification;

namespace Solsarel.Cnc.Machine.Automatic
{
  public sealed class AbortCauseCoordinator : IDisposable
  {
    private readonly AbortCauseHalComponent component_;
    private readonly MachineAbortCauseLatchConfig config_;
    private readonly IDialogService dialogService_;
    private readonly LoggingNotificationService notificationLog_;
    private readonly ILogger logger_;
    private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
    private bool started_;
    /// <summary>
    /// Stops presentation from being re-entered while a dialog is open; Reconcile returns early
    /// while this is set.
    /// </summary>
    private bool presenting_;
    /// <summary>
    /// Holds the sequence number written to Ack that has not yet been echoed on Acked; 0 means no
    /// acknowledgement is outstanding.
    /// </summary>
    private uint ackInFlight_;
    /// <summary>
    /// Set when arming is requested or lost while unsynchronized; the Synced handler consumes it to
    /// raise Arm again.
    /// </summary>
    private bool needsRearm_;
    private bool disposed_;

    /// <summary>
    /// Keys match case-insensitively, so "Door" and "door" both count as handled.
    /// </summary>
    public bool HandlesCause(string key) => config_.Causes.Any(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));

    public AbortCauseCoordinator(ISchedulerProvider schedulerProvider, AbortCauseHalComponent component,
      MachineAbortCauseLatchConfig config, IDialogService dialogService, LoggingNotificationService notificationLog = null)
    {
      if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
      component_ = component ?? throw new ArgumentNullException(nameof(component));
      config_ = config ?? throw new ArgumentNullException(nameof(config));
      dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
      notificationLog_ = notificationLog;
      logger_ = Log.ForContext<AbortCauseCoordinator>();

      // Both outputs start lowered, so the latch is neither armed nor acknowledged until Start
      // runs.
      component_.Arm.SetValue(false);
      component_.Ack.SetValue(0);

      Observable.Merge(
          component_.Armed.ValueObs.Select(_ => Unit.Default),
          component_.Pending.ValueObs.Select(_ => Unit.Default),
          component_.Seq.ValueObs.Select(_ => Unit.Default),
          component_.Acked.ValueObs.Select(_ => Unit.Default))
        .ObserveOn(schedulerProvider.Dispatcher)
        .Subscribe(_ => Reconcile())
        .DisposeWith(cleanup_);

      // StartWith plus DistinctUntilChanged emits the current sync state once and then only real
      // transitions.
      Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
          handler => component_.PropertyChanged += handler,
          handler => component_.PropertyChanged -= handler)
        .Where(e => e.EventArgs.PropertyName == nameof(component_.Synced))
        .Select(_ => component_.Synced)
        .StartWith(component_.Synced)
        .DistinctUntilChanged()
        .ObserveOn(schedulerProvider.Dispatcher)
        .Subscribe(synced =>
        {
          // Sync changes before Start are ignored; Start itself decides whether to arm now or
          // defer.
          if (!started_) return;
          if (!synced)
          {
            // Losing sync abandons any outstanding acknowledgement and lowers Arm; the flag makes
            // the next synced transition arm again.
            needsRearm_ = true;
            component_.Arm.SetValue(false);
            component_.Ack.SetValue(0);
            ackInFlight_ = 0;
            return;
          }

          if (needsRearm_)
          {
            needsRearm_ = false;
            component_.Arm.SetValue(true);
            logger_.Information("Hardware abort cause capture re-requested after HALTalk synchronization");
          }
        })
        .DisposeWith(cleanup_);
    }

    public void Start()
    {
      // A second call, or a call after Dispose, does nothing.
      if (disposed_ || started_) return;
      started_ = true;
      component_.Ack.SetValue(0);
      if (component_.Synced)
      {
        component_.Arm.SetValue(true);
        logger_.Information("Hardware abort cause capture requested");
      }
      else
      {
        needsRearm_ = true;
        logger_.Information("Hardware abort cause capture is waiting for HALTalk synchronization");
      }
      // Reconcile runs once now, so an event already latched while armed is presented without
      // waiting for a pin change.
      Reconcile();
    }

    private void Reconcile()
    {
      // Nothing happens before Start, after Dispose or while unsynchronized; a later pin change
      // triggers this again.
      if (!started_ || disposed_ || !component_.Synced) return;
      var seq = component_.Seq.Value;
      var acked = component_.Acked.Value;
      // An outstanding acknowledgement ends in one of two ways: Acked echoes it, or it is
      // abandoned because Seq moved to another event. Both cases reset Ack to 0 so the next event
      // can be acknowledged.
      if (ackInFlight_ != 0)
      {
        if (acked == ackInFlight_)
        {
          logger_.Information("Hardware abort event sequence {Sequence} acknowledged", ackInFlight_);
          component_.Ack.SetValue(0);
          ackInFlight_ = 0;
        }
        else if (seq != ackInFlight_)
        {
          component_.Ack.SetValue(0);
          ackInFlight_ = 0;
        }
      }

      // Presents only when the hardware reports armed, no dialog is open and no acknowledgement is
      // outstanding.
      if (!component_.Armed.Value || presenting_ || ackInFlight_ != 0) return;
      var pending = component_.Pending.Value;
      // Skips empty latches and events already acknowledged: seq 7 with acked 7 returns, while seq
      // 8 with acked 7 and a nonzero pending mask is presented.
      if (pending == 0 || seq == 0 || seq == acked) return;

      // Failures are logged, not rethrown, so the pin subscription keeps running and a later pin
      // change tries the same sequence again.
      try
      {
        PresentAndAcknowledge(seq, pending);
      }
      catch (Exception ex)
      {
        logger_.Error(ex, "Failed to present hardware abort event sequence {Sequence}", seq);
      }
    }

    private void PresentAndAcknowledge(uint sequence, uint pending)
    {
      presenting_ = true;
      try
      {
        // Only configured indices 0 to 31 can address a bit of the 32-bit pending mask; causes
        // come out in index order.
        var causes = config_.Causes.Where(c => c.Index >= 0 && c.Index < 32 && (pending & (1u << c.Index)) != 0)
          .OrderBy(c => c.Index)
          .ToList();
        var knownMask = causes.Aggregate(0u, (mask, cause) => mask | (1u << cause.Index));
        // Example: pending 0x0B with causes configured at indices 0 and 3 gives knownMask 0x09 and
        // unknownMask 0x02.
        var unknownMask = pending & ~knownMask;
        logger_.Warning("Hardware abort event captured: sequence {Sequence}, pending mask 0x{PendingMask:X8}, active mask 0x{ActiveMask:X8}, causes {CauseKeys}, unknown mask 0x{UnknownMask:X8}",
          sequence, pending, component_.Active.Value, causes.Select(c => c.Key).ToArray(), unknownMask);

        AppendNotifications(causes.Where(c => c.Presentation == MachineAbortCausePresentation.Notification));

        var dialogCauses = causes.Where(c => c.Presentation == MachineAbortCausePresentation.Dialog).ToList();
        // If the dialog closes with anything but Ok, this returns without acknowledging. The
        // finally block still clears presenting_, but the trailing Reconcile is skipped. The next
        // pin change presents the sequence again and publishes its notifications again.
        if (dialogCauses.Count != 0 && !ShowCombinedDialog(dialogCauses, unknownMask)) return;

        // Pins are read again because they may have changed during the dialog. Example: if pending
        // 0x05 was shown and Pending now reads 0x04, the current sequence is acknowledged. If it
        // reads 0x0C, bit 0x08 is new and nothing is acknowledged unless Seq is unchanged.
        var currentSequence = component_.Seq.Value;
        var sameLatch = (component_.Pending.Value & ~pending) == 0;
        if (currentSequence != 0 && (currentSequence == sequence || sameLatch))
        {
          ackInFlight_ = currentSequence;
          component_.Ack.SetValue(currentSequence);
        }
      }
      finally
      {
        presenting_ = false;
      }
      // Runs again after presenting_ is cleared, to pick up an Acked echo or a newer sequence that
      // arrived meanwhile.
      Reconcile();
    }

    private void AppendNotifications(IEnumerable<MachineAbortCauseDefinition> causes)
    {
      // Without a notification service, notification-type causes are only logged.
      if (notificationLog_ == null) return;
      var notifications = causes.Select(c => new Notification
      {
        Type = c.HealthSeverity == MachineAbortCauseHealthSeverity.Attention ? NotificationType.Warning : NotificationType.Error,
        Message = c.DisplayName,
        Details = c.Details,
        UtcTimestamp = DateTime.UtcNow
      }).ToList();
      if (notifications.Count != 0) notificationLog_.PublishRange(notifications);
    }

    private bool ShowCombinedDialog(IReadOnlyCollection<MachineAbortCauseDefinition> causes, uint unknownMask)
    {
      // One cause uses its name as the title; several become a newline-separated bulleted list.
      var title = causes.Count == 1 ? causes.First().DisplayName : string.Join("\n", causes.Select(c => "- " + c.DisplayName));
      var extraDetails = causes.Where(c => !string.IsNullOrWhiteSpace(c.Details))
        .Select(c => causes.Count == 1 ? c.Details : c.DisplayName + ": " + c.Details)
        .ToList();
      if (unknownMask != 0) extraDetails.Add($"Unmapped cause bits: 0x{unknownMask:X8}. Check the machine configuration.");
      // The call's Result is read directly, and only DialogResult.Ok lets the caller acknowledge.
      return dialogService_.ShowMessageDialog(new DialogDescriptorOkMessageBox("Machine Alert", title,
        string.Join(Environment.NewLine + Environment.NewLine, extraDetails), "Alert", false)).Result == DialogResult.Ok;
    }

    public void Dispose()
    {
      if (disposed_) return;
      disposed_ = true;
      // Arm and Ack are lowered before the subscriptions are dropped, so the latch is left
      // unarmed.
      component_.Arm.SetValue(false);
      component_.Ack.SetValue(0);
      cleanup_.Dispose();
    }
  }
}
