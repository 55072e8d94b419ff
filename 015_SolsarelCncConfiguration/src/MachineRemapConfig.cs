/*
 * Holds one remap entry as four titled INI properties (command, modal group, ngc file, argspec)
 * and writes them to the INI text as a single space-separated entry. A custom Newtonsoft converter
 * reads the four fields with defaults and writes them back through IniJsonHelpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration;
public class MachineRemaponfigJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) { return (objectType == typeof(MachineRemapConfig)); }
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var jobj = JObject.Load(reader);

        // Missing fields fall back to empty strings and modal group 0, matching GetDefaultConfig.
        var remapCmd = Solsarel.Core.JsonHelpers.ReadProperty<string>(jobj, "RemapCommand", string.Empty);
        var modGroup = Solsarel.Core.JsonHelpers.ReadProperty<int>(jobj, "ModalGroup", 0);
        var ngc = Solsarel.Core.JsonHelpers.ReadProperty<string>(jobj, "Ngc", string.Empty);
        var argspec = Solsarel.Core.JsonHelpers.ReadProperty<string>(jobj, "ArgSpec", string.Empty);
        return new MachineRemapConfig(remapCmd, modGroup, ngc, argspec);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        var remapConfig = value as MachineRemapConfig;
        if (remapConfig is null) { return; }

        writer.WriteStartObject();
        IniJsonHelpers.WriteProperty<string>(writer, "RemapCommand", remapConfig.RemapCommand);
        IniJsonHelpers.WriteProperty<int>(writer, "ModalGroup", remapConfig.ModalGroup);
        IniJsonHelpers.WriteProperty<string>(writer, "Ngc", remapConfig.Ngc);
        IniJsonHelpers.WriteProperty<string>(writer, "ArgSpec", remapConfig.ArgSpec);
        writer.WriteEndObject();
    }
}

[JsonConverter(typeof(MachineRemaponfigJsonConverter))]
public class MachineRemapConfig : IIniData
{
    public IniTitledProperty<string> RemapCommand { get; }
    public IniTitledProperty<int> ModalGroup { get; }
    public IniTitledProperty<string> Ngc { get; }
    public IniTitledProperty<string> ArgSpec { get; }

    /// <summary>
    /// Each value is wrapped with a display title and its INI key: REMAP, modalgroup, ngc and
    /// argspec.
    /// </summary>
    public MachineRemapConfig(string remapCommand, int modalgroup, string ngc, string argspec)
    {
        RemapCommand = new IniTitledProperty<string>("Command", "REMAP", remapCommand);
        ModalGroup = new IniTitledProperty<int>("Modal Group", "modalgroup", modalgroup);
        Ngc = new IniTitledProperty<string>("Ngc File", "ngc", ngc);
        ArgSpec = new IniTitledProperty<string>("Arg Spec", "argspec", argspec);
    }

    /// <summary>
    /// Writes the command and modal group, then the argspec only when it is non-blank, then the ngc
    /// entry last. The trailing space on each part separates it from the next; the options are not
    /// used.
    /// </summary>
    public void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
    {
        sb.Append($"{RemapCommand.GetIniKeyPrefix()}{RemapCommand.Value} ");
        sb.Append($"{ModalGroup.GetIniKeyPrefix()}{ModalGroup.Value} ");
        // A blank argspec, as in the default config or a missing JSON field, leaves the argspec
        // key out entirely.
        if (ArgSpec is not null && !string.IsNullOrWhiteSpace(ArgSpec.Value))
        {
            sb.Append($"{ArgSpec.GetIniKeyPrefix()}{ArgSpec.Value} ");
        }
        Ngc.AppendDefault(sb);
    }

    public static MachineRemapConfig GetDefaultConfig()
    {
        return new MachineRemapConfig(string.Empty, 0, string.Empty, string.Empty);
    }

}
