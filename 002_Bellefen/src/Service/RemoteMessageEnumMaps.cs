/*
 * Maps the container type of an incoming message onto a core remote-message category. Only the
 * seven operator and NML container types have a category; everything else maps to None.
 */
using Bellefen.Core;

namespace Bellefen.Service
{
    internal static class RemoteMessageEnumMaps
    {
        /// <summary>
        /// Any other container type yields None, which RemoteMessageService uses to drop the
        /// message without raising its event.
        /// </summary>
        internal static RemoteMessageType MapContainerTypeToRemoteMessageType(this ProtocolBuffers.ContainerType type)
        {
            switch (type)
            {
                case ProtocolBuffers.ContainerType.MtOperatorError:
                    return RemoteMessageType.OperatorError;
                case ProtocolBuffers.ContainerType.MtOperatorText:
                    return RemoteMessageType.OperatorText;
                case ProtocolBuffers.ContainerType.MtOperatorDisplay:
                    return RemoteMessageType.OperatorDisplay;
                case ProtocolBuffers.ContainerType.MtNmlError:
                    return RemoteMessageType.NmlError;
                case ProtocolBuffers.ContainerType.MtNmlText:
                    return RemoteMessageType.NmlText;
                case ProtocolBuffers.ContainerType.MtNmlDisplay:
                    return RemoteMessageType.NmlDisplay;
                case ProtocolBuffers.ContainerType.MtNmlLower:
                    return RemoteMessageType.NmlLower;
                default:
                    return RemoteMessageType.None;
            }
        }
    }
}
