namespace Solsarel.Core.Files
{
    /// <summary>
    /// Which way a synchronization with the controller is expected to move changes. Callers
    /// name each way several ways: Pull and FromMachine are FromRemote; Push and ToMachine are
    /// ToRemote.
    /// </summary>
    public enum SyncRemoteDirection
    {
        FromRemote = 0,
        Pull = FromRemote,
        FromMachine = FromRemote,

        ToRemote = 1,
        Push = ToRemote,
        ToMachine = ToRemote,
    }
}
