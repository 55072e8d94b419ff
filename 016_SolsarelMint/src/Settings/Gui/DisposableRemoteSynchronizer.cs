namespace Solsarel.Mint.Settings.Gui;

using System;
using Solsarel.Core.Command;
using Solsarel.Core.Files;

/// <summary>
/// Synchronizes remote and local paths when disposed.
///
/// This is intended to be used as a using block in a method to
/// ensure remote --> local sync when a block ends
/// </summary>
public class DisposableRemoteSynchronizer : IDisposable
{
    private bool disposed_ = false;
    private readonly ICommandHandler<SyncRemoteCommand> syncCommandHandler_;

    public DisposableRemoteSynchronizer(ICommandHandler<SyncRemoteCommand> syncCommandHandler)
    {
        syncCommandHandler_ = syncCommandHandler ?? throw new ArgumentNullException(nameof(syncCommandHandler));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposing always pulls from the remote to the local side, even when the using block exits
    /// with an exception. A second Dispose does not sync again.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed_)
        {
            if (disposing)
            {
                syncCommandHandler_.Execute(new SyncRemoteCommand(SyncRemoteDirection.FromRemote));
            }
            disposed_ = true;
        }
    }
}
