/*
 * Holds one received message both as its raw serialized bytes and as the parsed Container, with a
 * Handled flag that subscribers can set.
 */
using System;
using Bellefen.ProtocolBuffers;

namespace Bellefen.Service
{
    public sealed class CommandSidebandMessageEventArgs : EventArgs
    {
        public CommandSidebandMessageEventArgs(byte[] serialized, Container message)
        {
            this.Serialized = serialized;
            this.Message = message;
        }

        public byte[] Serialized { get; }

        public Container Message { get; }

        public bool Handled { get; set; }
    }
}
