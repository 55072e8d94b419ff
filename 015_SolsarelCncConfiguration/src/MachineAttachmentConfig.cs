using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Defines a single attachment slot (spindle or camera) on the toolhead.
	/// </summary>
	[JsonConverter(typeof(MachineAttachmentConfigJsonConverter))]
	public class MachineAttachmentConfig : IMachineComponentConfig, IOverlayableConfig, IComponentOverlayIdentity, IAllowMultipleInstances, IKeyedConfig
	{
		/// <summary>
		/// The base offset used to map attachment indices to tool numbers.
		/// Tool number = ToolNumberBase + Index.
		/// </summary>
		public const int ToolNumberBase = 41;

		// IMachineComponentConfig
		public string ComponentConfigTitle => "Attachment";
		/// <summary>
		/// The minimum priority places this after every HAL-emitting component, since it writes no
		/// HAL text.
		/// </summary>
		public int ComponentOutputPriority => int.MinValue; // runtime config, not HAL

		// Identity (IKeyedConfig via Key below)

		/// <summary>
		/// Short key identifying the attachment (e.g. "spindle", "camera").
		/// </summary>
		public TitledProperty<string> Key { get; }

		/// <summary>
		/// Attachment number. Used as the overlay identity of the attachment.
		/// </summary>
		public TitledProperty<int> Index { get; }

		/// <summary>
		/// Whether this attachment occupies the Z axis on the toolhead (true for
		/// spindle, false for cameras which are XY-only).
		/// </summary>
		public TitledProperty<bool> UsesZAxis { get; }

		/// <summary>
		/// True for spindle-type attachments.
		/// </summary>
		public TitledProperty<bool> IsSpindle { get; }

		/// <summary>
		/// Task-owned display label for attachment UI.
		/// </summary>
		public TitledProperty<string> DisplayName { get; }

		public AttachmentDefaultsConfig Defaults { get; }

		/// <summary>
		/// The tool number for this attachment: ToolNumberBase + Index.
		/// </summary>
		public int ToolNumber => ToolNumberBase + Index.Value;

		/// <summary>
		/// Attachment-owned probe configs.
		/// </summary>
		public IReadOnlyList<MachineConfigRef> Probes => probes_;
		/// <summary>
		/// Probes are copied into this list, so later changes to the caller's sequence don't reach
		/// the config.
		/// </summary>
		private readonly List<MachineConfigRef> probes_ = new List<MachineConfigRef>();

		public MachineAttachmentConfig(
			string key,
			int index,
			bool usesZAxis,
			bool isSpindle,
			string displayName,
			AttachmentDefaultsConfig defaults,
			IEnumerable<MachineConfigRef> probes = null)
		{
			Key = new TitledProperty<string>("Key", key);
			Index = new TitledProperty<int>("Attachment Number", index);
			UsesZAxis = new TitledProperty<bool>("Requires Z Axis", usesZAxis);
			IsSpindle = new TitledProperty<bool>("Is Spindle", isSpindle);
			DisplayName = new TitledProperty<string>("Display Name", displayName);
			Defaults = defaults;

			if (probes != null)
			{
				foreach (var probe in probes)
					probes_.Add(probe);
			}
		}

		/// <summary>
		/// Defaults the overlay compares against; a profile value equal to these is treated as
		/// unset by OverlayOnBase.
		/// </summary>
		public static MachineAttachmentConfig GetDefaultConfig()
		{
			return new MachineAttachmentConfig(
				key: string.Empty,
				index: 0,
				usesZAxis: true,
				isSpindle: false,
				displayName: string.Empty,
				defaults: AttachmentDefaultsConfig.GetDefaultConfig());
		}

		/// <summary>
		/// Identity is the index alone, so two attachments with the same number overlay each other
		/// even if their keys differ.
		/// </summary>
		public IEnumerable<object> GetOverlayIdentity() =>
			new object[] { typeof(MachineAttachmentConfig), Index.Value };

		/// <summary>
		/// The base is cast directly, so a base of another type throws rather than being ignored.
		/// </summary>
		public object OverlayOnBase(object baseConfig)
		{
			if (baseConfig == null)
				return this;

			var defaultCfg = GetDefaultConfig();
			var baseCfg = (MachineAttachmentConfig)baseConfig;
			// With no profile defaults the base's are used whole; otherwise the profile's are
			// layered over them.
			var defaults = Defaults != null
				? Defaults.OverlayOnBase(baseCfg.Defaults) as AttachmentDefaultsConfig
				: baseCfg.Defaults;

			return new MachineAttachmentConfig(
				OverlayHelpers.OverlayOnBase(Key, baseCfg.Key, defaultCfg.Key),
				OverlayHelpers.OverlayOnBase(Index, baseCfg.Index, defaultCfg.Index),
				OverlayHelpers.OverlayOnBase(UsesZAxis, baseCfg.UsesZAxis, defaultCfg.UsesZAxis),
				OverlayHelpers.OverlayOnBase(IsSpindle, baseCfg.IsSpindle, defaultCfg.IsSpindle),
				OverlayHelpers.OverlayOnBase(DisplayName, baseCfg.DisplayName, defaultCfg.DisplayName),
				defaults,
				OverlayHelpers.OverlayOnBase(Probes, baseCfg.Probes, "Key.Value"));
		}
	}

	public class MachineAttachmentConfigJsonConverter : JsonConverter
	{
		public override bool CanConvert(System.Type objectType) =>
			objectType == typeof(MachineAttachmentConfig);

		public override object ReadJson(
			JsonReader reader,
			System.Type objectType,
			object existingValue,
			JsonSerializer serializer)
		{
			var obj = JObject.Load(reader);
			var key = JsonHelpers.ReadProperty<string>(obj, "Key", string.Empty);
			var index = JsonHelpers.ReadProperty<int>(obj, "Index", 0);
			var usesZAxis = JsonHelpers.ReadProperty<bool>(obj, "UsesZAxis", true);
			var isSpindle = JsonHelpers.ReadProperty<bool>(obj, "IsSpindle", false);
			var displayName = JsonHelpers.ReadProperty<string>(obj, "DisplayName", string.Empty);
			// A missing Defaults block falls back to the defaults config, so loaded attachments
			// always carry one.
			var defaults = JsonHelpers.ReadProperty<AttachmentDefaultsConfig>(obj, "Defaults", null)
				?? AttachmentDefaultsConfig.GetDefaultConfig();
			var probes = JsonHelpers.ReadList<MachineConfigRef>(obj, "Probes");

			return new MachineAttachmentConfig(key, index, usesZAxis, isSpindle, displayName, defaults, probes);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (!(value is MachineAttachmentConfig cfg))
				return;

			writer.WriteStartObject();
			JsonHelpers.WriteTypeProperty<MachineAttachmentConfig>(writer, cfg);
			JsonHelpers.WriteProperty(writer, "Key", cfg.Key);
			JsonHelpers.WriteProperty(writer, "Index", cfg.Index);
			JsonHelpers.WriteProperty(writer, "UsesZAxis", cfg.UsesZAxis);
			JsonHelpers.WriteProperty(writer, "IsSpindle", cfg.IsSpindle);
			// An empty display name is left out, and reads back as empty through the default in
			// ReadJson.
			if (!string.IsNullOrEmpty(cfg.DisplayName.Value))
				JsonHelpers.WriteProperty(writer, "DisplayName", cfg.DisplayName);
			if (cfg.Defaults != null)
				JsonHelpers.WriteProperty(writer, "Defaults", cfg.Defaults, serializer);
			if (cfg.Probes != null && cfg.Probes.Count > 0)
				JsonHelpers.WriteArray(writer, "Probes", cfg.Probes, serializer);
			writer.WriteEndObject();
		}
	}
}
