/*
 * Describes hardware abort causes and turns them into the HAL text for one latch module instance.
 * MachineAbortCauseDefinition holds one cause: its pin index, its source net and how it is shown.
 * MachineAbortCauseLatchConfig first emits a `newinst` line whose pin count comes from the highest
 * cause index. It then wires each cause's input net to its pin, connects a fixed set of
 * arm/ack/status nets, and registers a matching GUI component if one is not already present.
 * Overlaying merges cause lists by index, and the JSON converter round-trips only the `Causes`
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Immutable description of one cause; Index selects the latch pin
    /// `cause-latch.cause.{Index}.in` that InputNet is wired to.
    /// </summary>
    public sealed class MachineAbortCauseDefinition
    {
        public int Index { get; }
        public string Key { get; }
        public string DisplayName { get; }
        public string InputNet { get; }
        public MachineAbortCausePresentation Presentation { get; }
        public string Details { get; }
        public bool StatusWorkspaceHint { get; }
        public MachineAbortCauseHealthSeverity HealthSeverity { get; }
        public bool BlocksRun { get; }

        /// <summary>
        /// Newtonsoft binds JSON properties to these parameters by name, so the parameter names
        /// must stay aligned with the property names written out by the serializer.
        /// </summary>
        [JsonConstructor]
        public MachineAbortCauseDefinition(
            int index,
            string key,
            string displayName,
            string inputNet,
            MachineAbortCausePresentation presentation = MachineAbortCausePresentation.Notification,
            string details = null,
            bool statusWorkspaceHint = false,
            MachineAbortCauseHealthSeverity healthSeverity = MachineAbortCauseHealthSeverity.Attention,
            bool blocksRun = false)
        {
            Index = index;
            Key = key;
            DisplayName = displayName;
            InputNet = inputNet;
            Presentation = presentation;
            Details = details;
            StatusWorkspaceHint = statusWorkspaceHint;
            HealthSeverity = healthSeverity;
            BlocksRun = blocksRun;
        }
    }

    [JsonConverter(typeof(MachineAbortCauseLatchConfigJsonConverter))]
    public sealed class MachineAbortCauseLatchConfig : IMachineComponentConfig, IHalModule, IHalEntry, IOverlayableConfig
    {
        public const string Module = "solsarel_cause_latch";

        public const string InstanceName = "cause-latch";

        public const string GuiComponentName = "gui-cause";

        /// <summary>
        /// Private copy built in the constructor, so later changes to the caller's sequence do not
        /// alter this config.
        /// </summary>
        private readonly List<MachineAbortCauseDefinition> causes_;

        public string ComponentConfigTitle => "Abort Cause Latch";

        public int ComponentOutputPriority => 400;

        public string ModuleName => Module;

        public string InstancePrefix => InstanceName;

        public IEnumerable<Type> Depends => Enumerable.Empty<Type>();

        public IEnumerable<MachineHalFunctConfig> Functions => new[]
        {
            new MachineHalFunctConfig("funct", "servo-thread", 240),
        };

        public IReadOnlyCollection<MachineAbortCauseDefinition> Causes => causes_.AsReadOnly();

        /// <summary>
        /// Pin count is the highest index plus one, not the number of causes, so gaps leave unused
        /// pins: indexes 0 and 3 give pincount=4. With no causes it is 1, so the module is still
        /// instantiated with one pin.
        /// </summary>
        public int PinCount => causes_.Count == 0 ? 1 : causes_.Max(c => c.Index) + 1;

        public MachineAbortCauseLatchConfig(IEnumerable<MachineAbortCauseDefinition> causes)
        {
            // A null sequence becomes an empty list, so Causes and PinCount never see null.
            causes_ = causes?.ToList() ?? new List<MachineAbortCauseDefinition>();
        }

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine($"newinst {ModuleName} {InstanceName} pincount={PinCount}");
        }

        public void AppendHalEntry(
            StringBuilder sb,
            MachineConfigCommonComponents commonComponents,
            IEnumerable<ConfigKvp> opts)
        {
            sb.AppendIniComment("Hardware Abort Cause Latch");

            // Causes are emitted in index order, so the HAL text is the same whatever order the
            // list was built or overlaid in.
            foreach (var cause in Causes.OrderBy(c => c.Index))
                HalHelpers.AppendHalNetConnection(
                    sb,
                    cause.InputNet,
                    $"{InstanceName}.cause.{cause.Index}.in");

            // Arm and ack are the nets that feed the latch; they are the two GUI pins created with
            // the last flag set to true in CreateGuiComponentConfig. The remaining nets carry
            // latch outputs.
            HalHelpers.AppendHalNetConnection(sb, "cause-arm", $"{InstanceName}.arm");
            HalHelpers.AppendHalNewNetConnection(
                sb,
                "cause-armed",
                $"{InstanceName}.armed");
            HalHelpers.AppendHalNewNetConnection(
                sb,
                "cause-active",
                $"{InstanceName}.active");
            HalHelpers.AppendHalNewNetConnection(
                sb,
                "cause-pending",
                $"{InstanceName}.pending");
            HalHelpers.AppendHalNewNetConnection(
                sb,
                "cause-seq",
                $"{InstanceName}.seq");
            HalHelpers.AppendHalNetConnection(sb, "cause-ack", $"{InstanceName}.ack");
            HalHelpers.AppendHalNewNetConnection(
                sb,
                "cause-acked",
                $"{InstanceName}.acked");
            HalHelpers.AppendHalNewNetConnection(
                sb,
                "cause-attn",
                $"{InstanceName}.attention");

            // The GUI component is added only when a provider exists and no component named
            // gui-cause (compared case-insensitively) is registered yet. This keeps repeated HAL
            // generation, or a pre-registered component, from producing a duplicate.
            if (commonComponents?.HalGuiCompProvider != null
                && !commonComponents.HalGuiCompProvider.Components.Any(
                    c => string.Equals(
                        c.ComponentName,
                        GuiComponentName,
                        StringComparison.OrdinalIgnoreCase)))
                commonComponents.HalGuiCompProvider.AppendRuntimeComponent(
                    CreateGuiComponentConfig());
        }

        /// <summary>
        /// Each pin's net name must equal a net connected in AppendHalEntry. The `attention` pin
        /// uses the shortened net `cause-attn`, as AppendHalEntry does.
        /// </summary>
        public static MachineHalGuiCompConfig CreateGuiComponentConfig()
        {
            return new MachineHalGuiCompConfig(
                GuiComponentName,
                new[]
                {
                    new MachineHalGuiPinConfig("arm", "cause-arm", "bit", true),
                    new MachineHalGuiPinConfig("ack", "cause-ack", "u32", true),
                    new MachineHalGuiPinConfig("armed", "cause-armed", "bit", false),
                    new MachineHalGuiPinConfig("active", "cause-active", "u32", false),
                    new MachineHalGuiPinConfig("pending", "cause-pending", "u32", false),
                    new MachineHalGuiPinConfig("seq", "cause-seq", "u32", false),
                    new MachineHalGuiPinConfig(
                        "acked",
                        "cause-acked",
                        "u32",
                        false),
                    new MachineHalGuiPinConfig(
                        "attention",
                        "cause-attn",
                        "bit",
                        false),
                });
        }

        /// <summary>
        /// One cause at index 0 fed by the `breakaway` net and shown as a dialog, giving PinCount
        /// 1.
        /// </summary>
        public static MachineAbortCauseLatchConfig GetDefaultConfig()
        {
            return new MachineAbortCauseLatchConfig(new[]
            {
                new MachineAbortCauseDefinition(
                    0,
                    "head-breakaway",
                    "Head breakaway",
                    "breakaway",
                    MachineAbortCausePresentation.Dialog,
                    healthSeverity: MachineAbortCauseHealthSeverity.Attention),
            });
        }

        /// <summary>
        /// A base of another type is ignored and this config is returned. An overlay with no causes
        /// leaves the base unchanged. Otherwise overlay causes replace base causes with the same
        /// index and base causes at other indexes are kept. For example, overlay {0} on base {0,1}
        /// yields the overlay's 0 followed by the base's 1.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (!(baseConfig is MachineAbortCauseLatchConfig baseCfg))
                return this;

            if (Causes.Count == 0)
                return baseCfg;

            var indexes = new HashSet<int>(Causes.Select(c => c.Index));
            return new MachineAbortCauseLatchConfig(
                Causes.Concat(baseCfg.Causes.Where(c => !indexes.Contains(c.Index))));
        }
    }

    public sealed class MachineAbortCauseLatchConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(MachineAbortCauseLatchConfig);

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            // Only the `Causes` property is read; if it is absent the result is null, which the
            // constructor turns into an empty cause list.
            var obj = JObject.Load(reader);
            var causes = obj["Causes"]?.ToObject<System.Collections.Generic.List<MachineAbortCauseDefinition>>(serializer);
            return new MachineAbortCauseLatchConfig(causes);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is MachineAbortCauseLatchConfig cfg))
                return;

            writer.WriteStartObject();
            // The type marker is written before `Causes`, and `Causes` is always written, even
            // when empty.
            JsonHelpers.WriteTypeProperty<MachineAbortCauseLatchConfig>(writer, cfg);
            JsonHelpers.WriteArray(writer, "Causes", cfg.Causes, serializer);
            writer.WriteEndObject();
        }
    }
}
