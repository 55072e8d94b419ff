/*
 * Writes an IniTitledProperty to JSON as a plain property holding only its Value; the title and
 * key are not written.
 */
using Solsarel.Core;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    public static class IniJsonHelpers
    {
        public static void WriteProperty<T>(this JsonWriter writer, string propname, IniTitledProperty<T> value,
            JsonSerializer serializer = null)
        {
            writer.WriteProperty(propname, value.Value, serializer);
        }
    }
}
