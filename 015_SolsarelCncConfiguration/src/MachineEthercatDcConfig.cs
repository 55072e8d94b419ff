/*
 * Holds the DcConfig settings of an EtherCAT slave: an integer assign/activate word and the Sync 0
 * cycle and shift strings. OverlayOnBase merges an instance over a base, with GetDefaultConfig
 * supplying the reference values.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using System;

namespace Solsarel.Cnc.Configuration
{
	[JsonConverter(typeof(MachineEthercatDcConfigJsonConverter))]
	public class MachineEthercatDcConfig : IOverlayableConfig
	{
		#region Public Properties

		public TitledProperty<int> AssignActivateWord { get; }
		public TitledProperty<string> Sync0Cycles { get; }
		public TitledProperty<string> Sync0Shift { get; }

		#endregion Public Properties

		#region Public Constructors

		public MachineEthercatDcConfig(int assignActivateWord, string sync0Cycles, string sync0Shift)
		{
			AssignActivateWord = new TitledProperty<int>("Assign / Activate Word", assignActivateWord);
			// Both strings are trimmed, so " *1 " is stored as "*1". A null sync0Cycles or
			// sync0Shift throws NullReferenceException here.
			Sync0Cycles = new TitledProperty<string>("Sync 0 Cycles", sync0Cycles.Trim());
			Sync0Shift = new TitledProperty<string>("Sync 0 Shift", sync0Shift.Trim());
		}

		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// The same values the JSON converter falls back to when a property is absent.
		/// </summary>
		public static MachineEthercatDcConfig GetDefaultConfig()
		{
			return new MachineEthercatDcConfig(0, "*1", "0");
		}

		/// <summary>
		/// A null base returns this same instance. Otherwise a new instance is built from the
		/// overlay of all three properties. A base of any other type throws InvalidCastException at
		/// the cast.
		/// </summary>
		public object OverlayOnBase(object baseConfig)
		{
			if (baseConfig == null)
			{
				return this;
			}

			MachineEthercatDcConfig defaultConfig = GetDefaultConfig();
			MachineEthercatDcConfig mBaseConfig = (MachineEthercatDcConfig)baseConfig;
			return new MachineEthercatDcConfig(
				OverlayHelpers.OverlayOnBase(AssignActivateWord, mBaseConfig.AssignActivateWord, defaultConfig.AssignActivateWord),
				OverlayHelpers.OverlayOnBase(Sync0Cycles, mBaseConfig.Sync0Cycles, defaultConfig.Sync0Cycles),
				OverlayHelpers.OverlayOnBase(Sync0Shift, mBaseConfig.Sync0Shift, defaultConfig.Sync0Shift));
		}

		#endregion Public Methods
	}
}
