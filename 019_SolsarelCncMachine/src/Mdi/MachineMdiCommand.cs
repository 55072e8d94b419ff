/*
 * Carries one MDI command line with its timeout, sync and history flags as an immutable value, and
 * round-trips it through Newtonsoft.Json via a custom converter attached by attribute. Equality
 * looks at the command line alone, so two commands with different timeouts or flags compare equal.
 */
using Solsarel.Core;
using Solsarel.Core.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Machine.Mdi
{
    /// <summary>
    /// The attribute makes Newtonsoft.Json use MachineMdiCommandJsonConverter whenever this type is
    /// serialized or deserialized, without registering the converter on the serializer.
    /// </summary>
    [JsonConverter(typeof(MachineMdiCommandJsonConverter))]
    public class MachineMdiCommand : IEquatable<MachineMdiCommand>
    {
        public string MdiCommandLine { get; }
        public bool HideFromHistory { get; }

        public int TimeoutMs { get; }

        public bool ForceSync { get; }

        public MachineMdiCommand(string mdiCommandLine, int timeoutms = 120000, bool forceSync = true, bool hideFromHistory = true)
        {
            MdiCommandLine = mdiCommandLine;
            HideFromHistory = hideFromHistory;
            TimeoutMs = timeoutms;
            ForceSync = forceSync;
        }

        #region IEquatable

        public bool Equals(MachineMdiCommand other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only MdiCommandLine takes part here; TimeoutMs, ForceSync and HideFromHistory are
            // ignored, and the comparison itself is delegated to the CompareLowerNoWhitespace
            // extension.
            return MdiCommandLine.CompareLowerNoWhitespace(other.MdiCommandLine);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MachineMdiCommand);
        }

        public override int GetHashCode()
        {
            return MdiCommandLine.GetHashCode();
        }

        public static bool operator ==(MachineMdiCommand left, MachineMdiCommand right)
        {
            // The static object.Equals returns true for two nulls and false for one null before
            // calling the virtual Equals, so the operators never dereference a null operand.
            return Equals(left, right);
        }

        public static bool operator !=(MachineMdiCommand left, MachineMdiCommand right)
        {
            return !Equals(left, right);
        }

        #endregion IEquatable
    }

    public class MachineMdiCommandJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineMdiCommand);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);

            // Absent properties fall back to the defaults given here; HideFromHistory falls back
            // to false on read even though the constructor defaults it to true.
            var hideFromHistory = JsonHelpers.ReadProperty(o, nameof(MachineMdiCommand.HideFromHistory), false);
            var mdiCommandLine = JsonHelpers.ReadProperty(o, nameof(MachineMdiCommand.MdiCommandLine), string.Empty);
            var timeoutms = JsonHelpers.ReadProperty(o, nameof(MachineMdiCommand.TimeoutMs), 0);
            var forceSync = JsonHelpers.ReadProperty(o, nameof(MachineMdiCommand.ForceSync), true);
            // A TimeoutMs of 0, including the read fallback, becomes 120000, so an object holding
            // only an MdiCommandLine yields a 120000 ms timeout with ForceSync true.
            return new MachineMdiCommand(mdiCommandLine, timeoutms == 0 ? 120000 : timeoutms, forceSync, hideFromHistory);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value of another type or a null writer produces no output at all, not even an
            // empty object.
            if (!(value is MachineMdiCommand p) || writer is null)
                return;

            writer.WriteStartObject();

            // Property names come from nameof, so they match the names ReadJson looks up.
            writer.WriteProperty(nameof(p.MdiCommandLine), p.MdiCommandLine);
            writer.WriteProperty(nameof(p.TimeoutMs), p.TimeoutMs);
            writer.WriteProperty(nameof(p.HideFromHistory), p.HideFromHistory);
            writer.WriteProperty(nameof(p.ForceSync), p.ForceSync);

            writer.WriteEndObject();
        }
    }
}
