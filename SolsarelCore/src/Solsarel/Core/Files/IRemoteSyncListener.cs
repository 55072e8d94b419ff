namespace Solsarel.Core.Files
{
    /// <summary>Told before files are sent to the controller and after files came back from it.</summary>
    public interface IRemoteSyncListener
    {
        /// <summary>Write what must go to the controller into the local repository now.</summary>
        void SyncToSend();

        /// <summary>Read what came from the controller out of the local repository now.</summary>
        void SyncFromReceived();
    }
}
