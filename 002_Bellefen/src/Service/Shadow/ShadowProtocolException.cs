using System;

namespace Bellefen.Service.Shadow
{
    /// <summary>
    /// A shadow-capture message or artifact that breaks the protocol.
    /// </summary>
    public class ShadowProtocolException : Exception
    {
        public ShadowProtocolException(string message) : base(message)
        {
        }

        public ShadowProtocolException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
