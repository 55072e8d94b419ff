/*
 * Models the interpreter section of a generated INI file, titled RS274NGC, together with its JSON
 * form. It holds the feature flags, the parameter file, the subroutine path and an optional abort
 * command, plus two remap lists: one fixed at construction and one replaced later through
 * SetContributedRemaps. AppendIniData writes the base section data, then the scalar keys, then own
 * remaps, then contributed remaps, and last the abort call. The JSON converter round-trips only
 * the constructor inputs, so contributed remaps are not stored in JSON and must be set again after
 * loading.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineInterpConfigJsonConverter))]
    public class MachineInterpConfig : IniSection, IMachineComponentConfig
    {
        public string ComponentConfigTitle => "Interpreter";

        public int ComponentOutputPriority => int.MinValue;

        public IniTitledProperty<string> ParameterFile { get; }

        public IniTitledProperty<string> SubroutinePath { get; }

        public IniTitledProperty<int> Features { get; }

        public IniTitledProperty<string> AbortCommand { get; }

        private readonly List<MachineRemapConfig> remaps_ = new List<MachineRemapConfig>();
        /// <summary>
        /// Exposed as a read-only wrapper, so this list can only be filled through the constructor.
        /// </summary>
        public IReadOnlyCollection<MachineRemapConfig> Remaps => remaps_.AsReadOnly();

        private readonly List<MachineRemapConfig> contributedRemaps_ = new List<MachineRemapConfig>();
        public IReadOnlyCollection<MachineRemapConfig> ContributedRemaps => contributedRemaps_.AsReadOnly();

        /// <summary>
        /// Replaces rather than appends: each call clears the previous contributions, and passing
        /// null leaves the list empty.
        /// </summary>
        public void SetContributedRemaps(IEnumerable<MachineRemapConfig> remaps)
        {
            contributedRemaps_.Clear();
            if (remaps != null)
            {
                contributedRemaps_.AddRange(remaps);
            }
        }

        /// <summary>
        /// A null remaps argument gives an empty list; a null abortcommand still creates the
        /// property, but with a null value, which AppendIniData then skips.
        /// </summary>
        public MachineInterpConfig(int features,
            string parameterfile, string subpath,
            IEnumerable<MachineRemapConfig> remaps = null,
            string abortcommand = null)
        {
            IniSectionTitle = "RS274NGC";

            ParameterFile = new IniTitledProperty<string>("Parameter File", "PARAMETER_FILE", parameterfile);
            SubroutinePath = new IniTitledProperty<string>("Subroutine Path", "SUBROUTINE_PATH", subpath);
            Features = new IniTitledProperty<int>("Features", "FEATURES", features);
            AbortCommand = new IniTitledProperty<string>("Abort Command", "ON_ABORT_COMMAND", abortcommand);

            if (remaps != null)
            {
                foreach (var remap in remaps)
                    remaps_.Add(remap);
            }
        }

        /// <summary>
        /// Output order is fixed: FEATURES, PARAMETER_FILE, SUBROUTINE_PATH, then own remaps before
        /// contributed ones, and the abort line last.
        /// </summary>
        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            base.AppendIniData(sb, opts);

            Features.AppendDefault(sb);
            ParameterFile.AppendDefault(sb);
            SubroutinePath.AppendDefault(sb);

            foreach (var remap in remaps_)
                remap.AppendIniData(sb, opts);

            foreach (var remap in contributedRemaps_)
                remap.AppendIniData(sb, opts);

            // Written only for a non-empty value; for a value of on_abort the line is the
            // property's key prefix followed by o<on_abort> call.
            if (AbortCommand != null && !string.IsNullOrEmpty(AbortCommand.Value))
                sb.AppendUnixLine(AbortCommand.GetIniKeyPrefix() + "o<" + AbortCommand.Value + "> call");
        }

        public static MachineInterpConfig GetDefaultConfig()
        {
            // Features 12, no remaps and no abort command.
            return new MachineInterpConfig(12, "nc/mach.var", "nc/");
        }
    }

    public class MachineInterpConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
            => objectType == typeof(MachineInterpConfig);

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Missing keys fall back to empty strings and 0, so a missing AbortCommand becomes an
            // empty string and produces no INI line.
            var jo = JObject.Load(reader);

            var parameterfile = jo.ReadProperty<string>("ParameterFile", string.Empty);
            var subpath = jo.ReadProperty<string>("SubroutinePath", string.Empty);
            var features = jo.ReadProperty<int>("Features", 0);
            var abortcmd = jo.ReadProperty<string>("AbortCommand", string.Empty);
            var remaps = jo.ReadList<MachineRemapConfig>("Remaps");
            return new MachineInterpConfig(features, parameterfile, subpath, remaps, abortcmd);
        }

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is MachineInterpConfig cfg)
            {
                writer.WriteStartObject();

                JsonHelpers.WriteTypeProperty<MachineInterpConfig>(writer, cfg);
                IniJsonHelpers.WriteProperty(writer, "ParameterFile", cfg.ParameterFile);
                IniJsonHelpers.WriteProperty(writer, "SubroutinePath", cfg.SubroutinePath);
                IniJsonHelpers.WriteProperty(writer, "Features", cfg.Features);
                if (cfg.AbortCommand != null)
                    IniJsonHelpers.WriteProperty(writer, "AbortCommand", cfg.AbortCommand);

                // The Remaps array is omitted entirely when the list is empty.
                if (cfg.Remaps.Count > 0)
                    JsonHelpers.WriteArray(writer, "Remaps", cfg.Remaps, serializer);

                writer.WriteEndObject();
            }
        }
    }
}
