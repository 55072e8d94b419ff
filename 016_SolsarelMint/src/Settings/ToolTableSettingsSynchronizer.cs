/*
 * Feeds the tool offset provider's offsets into ToolTableSettings.Offsets from construction until
 * disposal. Connect first delivers the offsets already known and then each later change set. Each
 * set is merged into the current settings collection, keyed by offset index. The result is
 * assigned through the Offsets setter, which rehooks its change handler.
 */
namespace Solsarel.Mint.Settings;

using System;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Core.Reactive;
using ReactiveUI;

/// <summary>
/// Synchronizes the machine tool offsets with the persisted tool table settings.
/// </summary>
public class ToolTableSettingsSynchronizer : ReactiveObject, IDisposable
{
    private bool disposed_;
    private readonly IDisposable cleanup_;

    private readonly ISchedulerProvider schedulerProvider_;
    private readonly IIndexedOffsetProvider<ToolOffset> toolOffsetProvider_;
    private readonly ToolTableSettings settings_;

    public ToolTableSettingsSynchronizer(
        ISchedulerProvider schedulerProvider,
        IIndexedOffsetProvider<ToolOffset> toolOffsetProvider,
        ToolTableSettings settings)
    {
        schedulerProvider_ = schedulerProvider
                             ?? throw new ArgumentNullException(nameof(schedulerProvider));
        toolOffsetProvider_ = toolOffsetProvider
                              ?? throw new ArgumentNullException(nameof(toolOffsetProvider));
        settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

        cleanup_ = toolOffsetProvider_.Offsets.Connect()
            .ObserveOn(schedulerProvider_.Immediate)
            .Subscribe(changes => settings_.Offsets = SettingsCollectionSync.ApplyCacheChanges(
                settings_.Offsets,
                changes,
                offset => offset.Index));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Calls after the first are ignored, and the subscription is disposed only on the disposing
    /// path.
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
