/*
 * Keeps NcParameterSettings.Parameters in step with the parameter provider's numbered parameters.
 * The constructor subscribes to the provider's cache at once. Each change set, the first of which
 * holds the existing parameters, is merged into the settings collection keyed by parameter
 * address, and the result is assigned back through the property. After disposal, provider changes
 * no longer reach the settings.
 */
namespace Solsarel.Mint.Settings;

using System;
using System.Reactive.Linq;
using Solsarel.Cnc.Interp;
using Solsarel.Core.Reactive;
using ReactiveUI;

/// <summary>
/// Synchronizes the <see cref="NcParameter"/>s in the <see cref="INcParameterProvider"/>
/// with the application <see cref="NcParameterSettings"/>.
/// </summary>
public class NcParametersSettingsSynchronizer : ReactiveObject, IDisposable
{
    private bool disposed_;
    private readonly IDisposable cleanup_;

    private readonly ISchedulerProvider schedulerProvider_;
    private readonly INcParameterProvider ncParameterProvider_;
    private readonly NcParameterSettings settings_;

    public NcParametersSettingsSynchronizer(
        ISchedulerProvider schedulerProvider,
        INcParameterProvider ncParameterProvider,
        NcParameterSettings settings)
    {
        schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
        ncParameterProvider_ = ncParameterProvider ?? throw new ArgumentNullException(nameof(ncParameterProvider));
        settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

        cleanup_ = ncParameterProvider_
            .NumberedParameters.Connect()
            .ObserveOn(schedulerProvider_.Immediate)
            .Subscribe(changes => settings_.Parameters = SettingsCollectionSync.ApplyCacheChanges(
                    settings_.Parameters,
                    changes,
                    parameter => parameter.Address));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Calls after the first do nothing, because the first pass sets disposed_.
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
