namespace Solsarel.Cnc.Machine.Launching
{
    public static class LaunchingStrings
    {
        /// <summary>
        /// Status texts shown while the controller connection starts up and shuts down.
        /// </summary>
        public const string LoadingMessageSearching = @"Searching for controller...";
        public const string LoadingMessageStarting = @"Starting controller services...";
        public const string StoppingControlMessage = @"Stopping controller services...";
        public const string InitializingControlMessage = @"Initializing controller...";
    }
}
