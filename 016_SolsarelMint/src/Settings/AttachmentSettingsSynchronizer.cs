/*
 * Mirrors the attachment controller's attachment cache and default attachment name into the
 * persisted AttachmentSettings for as long as the object lives. The constructor opens both
 * subscriptions, so settings start updating as soon as it returns, and no separate start call
 * exists. Each cache change set is merged into AttachmentParameters, keyed by attachment index,
 * and the result replaces the property. Both subscriptions share one disposable, which Dispose
 * tears down.
 */
namespace Solsarel.Mint.Settings;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core.Reactive;
using ReactiveUI;

/// <summary>
/// Synchronizes the current attachment parameters and machine attachments.
/// </summary>
public class AttachmentSettingsSynchronizer : ReactiveObject, IDisposable
{
    private bool disposed_;
    private readonly IDisposable cleanup_;

    private readonly ISchedulerProvider schedulerProvider_;
    private readonly AttachmentController attachmentController_;
    private readonly IObservableCache<AttachmentParams, int> machineAttachments_;
    private readonly AttachmentSettings settings_;

    public AttachmentSettingsSynchronizer(
        ISchedulerProvider schedulerProvider,
        AttachmentController attachmentController,
        AttachmentSettings settings)
    {
        schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
        attachmentController_ = attachmentController ?? throw new ArgumentNullException(nameof(attachmentController));
        settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

        machineAttachments_ = attachmentController.Attachments;
        // Connect emits the cache's current items as its first change set, so the settings match
        // the existing attachments right away and not only after later edits.
        var attachmentsSyncDisposable = machineAttachments_.Connect()
            .ObserveOn(schedulerProvider_.Immediate)
            .Subscribe(changes =>
            {
                // The returned collection is assigned back rather than left as a mutation, so
                // every update goes through the property setter; entries are keyed by Index.Value.
                settings_.AttachmentParameters = SettingsCollectionSync.ApplyCacheChanges(
                    settings_.AttachmentParameters,
                    changes,
                    attachment => attachment.Index.Value);
            });

        var defaultMeasuringAttachmentDisposable = this.WhenAnyValue(x => x.attachmentController_.DefaultAttachmentName)
            .ObserveOn(schedulerProvider_.Immediate)
            .Subscribe(defaultName =>
            {
                // A null or empty name is ignored, so a controller without a default never clears
                // the stored measuring attachment.
                if (string.IsNullOrEmpty(defaultName))
                    return;
                // Writing only when the value differs avoids setting the stored name to the value
                // it already holds.
                if (defaultName != settings_.DefaultMeasuringAttachment)
                {
                    settings_.DefaultMeasuringAttachment = defaultName;
                }
            });

        cleanup_ = new CompositeDisposable
        {
            attachmentsSyncDisposable,
            defaultMeasuringAttachmentDisposable,
        };
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed_ flag makes repeated calls do nothing, and the subscriptions are released only
    /// when disposing is true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed_)
        {
            if (disposing)
            {
                cleanup_.Dispose();
            }

            disposed_ = true;
        }
    }
}
