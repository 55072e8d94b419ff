/*
 * Holds one probe attachment's settings as titled properties and converts them between unit
 * systems and JSON. Each setting is wrapped in a TitledProperty together with a display title, so
 * the feed rates appear as "Search Feed Rate" and "Latch Feed Rate". The config is never modified
 * after construction. ResolveConfigUnits and GetInNewUnits each return a new instance, and
 * GetInNewUnits may return the same instance. ProbeConfigJsonConverter writes the eight properties
 * under fixed keys and reads them back through the constructor, substituting sentinel values for
 * any keys that are missing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Probing {
	[JsonConverter(typeof(ProbeConfigJsonConverter))]
	public class ProbeConfig {
		/// <summary>
		/// Sentinel index that ReadJson passes when the JSON has no "Index" key.
		/// </summary>
		public const int UnsetIndex = -1;

		public TitledProperty<int> Index { get; }
		public TitledProperty<string> Description { get; }
		public TitledProperty<UnitizedPosition> Offset { get; }
		public TitledProperty<double> HighFeed { get; }
		public TitledProperty<double> LowFeed { get; }
		public TitledProperty<double> RetryDwellTimeSeconds { get; }
		public TitledProperty<double> Diameter { get; }
		public TitledProperty<UnitizedPosition> Overtravel { get; }
		
		public ProbeConfig(int index, string description, 
		    UnitizedPosition offset,
		    double highfeed,
		    double lowfeed,
		    double retryDwellTimeSeconds,
		    double diameter,
		    UnitizedPosition overtravel
		) {
			Index = new TitledProperty<int>("Index", index);
			Description = new TitledProperty<string>("Description", description);

			Offset = new TitledProperty<UnitizedPosition>("Offset", offset);
			HighFeed = new TitledProperty<double>("Search Feed Rate", highfeed);
			LowFeed = new TitledProperty<double>("Latch Feed Rate", lowfeed);

			RetryDwellTimeSeconds = new TitledProperty<double>("Retry Dwell Time", retryDwellTimeSeconds);
			Diameter = new TitledProperty<double>("Diameter", diameter);
			
			Overtravel = new TitledProperty<UnitizedPosition>("Overtravel", overtravel);
		}

		/// <summary>
		/// Both positions use the given units and a fresh Position, and the feeds, dwell and
		/// diameter start at zero.
		/// </summary>
		public static ProbeConfig GetDefaultConfig(UnitDetail linear, UnitDetail angular) {
			return new ProbeConfig(1, "New Attachment", 
			   new UnitizedPosition(linear, angular, new Position()),
			   0, 0, 0, 0,
			   new UnitizedPosition(linear, angular, new Position()) 
			);
		}

		/// <summary>
		/// Resolves the config units given the specified provider.
		/// We clone the overtravel, offset and diameter values, but the
		/// units in the config are not changed in this routine.
		/// </summary>
		/// <returns>The config units.</returns>
		/// <param name="unitProvider">Unit provider.</param>
		public ProbeConfig ResolveConfigUnits(IUnitDetailProvider unitProvider) {
			// Offset must also be set, because its units are read on both branches below.
			if (unitProvider == null) {
				throw new ArgumentNullException(nameof(unitProvider));
			}

			UnitizedPosition resolvedOvertravel = null;

 			// A missing overtravel is replaced by a fresh Position in the offset's units, so the
 			// result always has Overtravel set. A present overtravel keeps its Position, with its
 			// units looked up again by abbreviation.
 			resolvedOvertravel = Overtravel.Value == null ? 
				new UnitizedPosition(
					unitProvider.GetUnitByAbbreviation(Offset.Value.LinearUnits.Abbreviation),
					unitProvider.GetUnitByAbbreviation(Offset.Value.AngularUnits.Abbreviation),
					new Position()) : 
				new UnitizedPosition(
					unitProvider.GetUnitByAbbreviation(Overtravel.Value.LinearUnits.Abbreviation),
					unitProvider.GetUnitByAbbreviation(Overtravel.Value.AngularUnits.Abbreviation),
					Overtravel.Value.Position);
			
			// The offset is rebuilt the same way, while feeds, dwell and diameter are copied
			// unchanged.
			return new ProbeConfig(Index.Value, Description.Value,
				new UnitizedPosition(
					unitProvider.GetUnitByAbbreviation(Offset.Value.LinearUnits.Abbreviation),
					unitProvider.GetUnitByAbbreviation(Offset.Value.AngularUnits.Abbreviation),
					Offset.Value.Position),
				HighFeed.Value,
				LowFeed.Value,
				RetryDwellTimeSeconds.Value,
                Diameter.Value,
				resolvedOvertravel
			);
		}

		public ProbeConfig GetInNewUnits(UnitDetail linearUnits, UnitDetail angularUnits) {
			// Only the linear units are compared. A request that differs only in angular units
			// therefore returns this config unchanged.
			if (Offset.Value.LinearUnits == linearUnits) {
				return this;
			}

			// One linear factor scales the feeds and the diameter. For example, a factor of 0.5
			// turns a high feed of 200 into 100. The dwell time is not scaled.
			double unitConversion = Offset.Value.LinearUnits.GetConversionTo(linearUnits);

			// Overtravel is read without a null check, so callers need a config with Overtravel
			// set, such as one returned by ResolveConfigUnits.
			return new ProbeConfig(Index.Value, Description.Value,
			                       Offset.Value.GetInNewUnits(linearUnits, angularUnits),
			                       HighFeed.Value * unitConversion,
			                       LowFeed.Value * unitConversion, RetryDwellTimeSeconds.Value,
			                       Diameter.Value * unitConversion,
			                       Overtravel.Value.GetInNewUnits(linearUnits, angularUnits));

		}

	}

	public class ProbeConfigJsonConverter : JsonConverter {

		public override bool CanConvert(Type objectType) {
			return (objectType == typeof(ProbeConfig));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer){
			JObject jsonObject = JObject.Load(reader);
			// Missing keys are passed defaults: -1 for the index, feeds and dwell, an empty
			// description, 0 for the diameter, and null for both positions.
			int index = JsonHelpers.ReadProperty(jsonObject, "Index", (int)ProbeConfig.UnsetIndex);
			string description = JsonHelpers.ReadProperty(jsonObject, "Description", string.Empty);
			UnitizedPosition offset = JsonHelpers.ReadProperty(jsonObject, "Offset", default(UnitizedPosition));
			double highFeed = JsonHelpers.ReadProperty(jsonObject, "HighFeed", (double)(-1));
			double lowFeed = JsonHelpers.ReadProperty(jsonObject, "LowFeed", (double)(-1));
			double retry = JsonHelpers.ReadProperty(jsonObject, "RetryDwellTimeSeconds", (double)(-1));
			double diameter = JsonHelpers.ReadProperty(jsonObject, "Diameter", (double)0);
			UnitizedPosition overtravel = JsonHelpers.ReadProperty(jsonObject, "Overtravel", default(UnitizedPosition));
			return new ProbeConfig(index, description, offset, highFeed, lowFeed, retry, diameter, overtravel);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer){
			if (writer == null) {
				throw new ArgumentNullException(nameof(writer));
			}

			// A value that is not a ProbeConfig writes nothing at all, not even an empty object.
			var config = value as ProbeConfig;
			if (config == null) {
				return;
			}

			writer.WriteStartObject();
			// These keys must match the ones ReadJson looks up. Only the two positions are given
			// the serializer.
			JsonHelpers.WriteProperty(writer, "Index", config.Index);
			JsonHelpers.WriteProperty(writer, "Description", config.Description);
			JsonHelpers.WriteProperty(writer, "Offset", config.Offset, serializer);
			JsonHelpers.WriteProperty(writer, "HighFeed", config.HighFeed);
			JsonHelpers.WriteProperty(writer, "LowFeed", config.LowFeed);
			JsonHelpers.WriteProperty(writer, "RetryDwellTimeSeconds", config.RetryDwellTimeSeconds);
			JsonHelpers.WriteProperty(writer, "Diameter", config.Diameter);
			JsonHelpers.WriteProperty(writer, "Overtravel", config.Overtravel, serializer);
			writer.WriteEndObject();

		}
	}

}
