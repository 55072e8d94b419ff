/*
 * Immutable description of one configurable key: its key, display name, value type and default
 * value as a string, all set once by the constructor.
 */
using System;

namespace Solsarel.Cnc.Configuration
{
    public sealed class FlashConfigurableKey
    {
        public string Key { get; }
        public string FriendlyName { get; }
        public FlashKeyType ValueType { get; }
        public string DefaultValue { get; }

        public FlashConfigurableKey(string key, string friendlyName, FlashKeyType valueType, string defaultValue)
        {
            Key = key;
            FriendlyName = friendlyName;
            ValueType = valueType;
            DefaultValue = defaultValue;
        }
    }
}
