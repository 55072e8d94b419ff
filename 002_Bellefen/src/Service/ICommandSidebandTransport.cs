using Bellefen.Service.Channels;
using System;

namespace Bellefen.Service
{
    /// <summary>
    /// Represents the transport of command sideband messages
    /// </summary>
    public interface ICommandSidebandTransport
    {
        /// <summary>
        /// Raised when a sideband message has been received
        /// </summary>
        event EventHandler<CommandSidebandMessageEventArgs> SidebandMessageReceived;

        /// <summary>
        /// Raised when the channel state has chaned
        /// </summary>
        event EventHandler<ChannelState> ChannelStateChanged;

        /// <summary>
        /// The current connection state of the underlying communication channel
        /// </summary>
        ChannelState ChannelState { get; }

        /// <summary>
        /// Sets a message to be sent on the sideband communication channel
        /// </summary>
        /// <param name="serializedContainer">The serialized container to be sent</param>
        /// <param name="transmitCompleted">An optional action to be called when transmission has been completed</param>
        void SendSideband(byte[] serializedContainer, Action<bool> transmitCompleted = null);
    }
}
