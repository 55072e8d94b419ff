using System;
using System.Collections.Generic;
using System.Linq;
using Bellefen.Core;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;

namespace Solsarel.Cnc.Machine.Attachments
{
    /// <summary>
    /// Groups the HAL pins of one drill station. Every input is required; the drill number is not
    /// range-checked.
    /// </summary>
    public class DrillStationBinding
    {
        /// <summary>
        /// Human-readable drill number
        /// </summary>
        public int DrillNumber { get; }

        /// <summary>
        /// BIT Input from HAL.
        /// True if enabled.
        /// </summary>
        public IMachineInput<bool> Enable { get; }

        /// <summary>
        /// BIT Input from HAL.
        /// True if purged from Aggregator.
        /// </summary>
        public IMachineInput<bool> Purged { get; }

        /// <summary>
        /// BIT Input from HAL.
        /// True if overloaded from Aggregator.
        /// </summary>
        public IMachineInput<bool> Overload { get; }

        /// <summary>
        /// BIT input from HAL.
        /// True if driven by user override.
        /// </summary>
        public IMachineInput<bool> UserPurgeActive { get; }

        /// <summary>
        /// BIT input from HAL.
        /// True if driven by GCode motion.
        /// </summary>
        public IMachineInput<bool> MotionLiftActive { get; }

        /// <summary>
        /// BIT input from HAL. 
        /// Effective lift command (aggregate).
        /// </summary>
        public IMachineInput<bool> EffectiveLiftCommand { get; }

        public DrillStationBinding(int drillNumber, IMachineInput<bool> enable, IMachineInput<bool> purged, IMachineInput<bool> overload, IMachineInput<bool> userPurgeActive, IMachineInput<bool> motionLiftActive, IMachineInput<bool> effectiveLiftCommand)
        {
            DrillNumber = drillNumber;
            Enable = enable ?? throw new ArgumentNullException(nameof(enable));
            Purged = purged ?? throw new ArgumentNullException(nameof(purged));
            Overload = overload ?? throw new ArgumentNullException(nameof(overload));
            UserPurgeActive = userPurgeActive ?? throw new ArgumentNullException(nameof(userPurgeActive));
            MotionLiftActive = motionLiftActive ?? throw new ArgumentNullException(nameof(motionLiftActive));
            EffectiveLiftCommand = effectiveLiftCommand ?? throw new ArgumentNullException(nameof(effectiveLiftCommand));
        }
    }

    /// <summary>
    /// Remote HAL component "gui-drill". Pins are only created for drills 1 to 3 whose "drillN-"
    /// pins appear in the configuration.
    /// </summary>
    public class DrillHalComponent : HalComponent
    {
        public const string ComponentName = "gui-drill";

        /// <summary>
        /// BIT output to HAL.
        /// True if enabled from GUI.
        /// </summary>
        public IMachineOutput<bool> DrillEnable { get; private set; }

        /// <summary>
        /// S32 Output to HAL.
        /// Target position of purge. 
        /// </summary>
        public IMachineOutput<int> UserPurgeTarget { get; private set; }

        /// <summary>
        /// Bit Input from HAL.
        /// True if drive by user override.
        /// </summary>
        public IMachineInput<bool> UserOverride { get; private set; }

        /// <summary>
        /// Bit Input from HAL optional.
        /// True if purged.
        /// </summary>
        public IMachineInput<bool> Drill1Purged { get; private set; }

        /// <summary>
        /// Bit Input from HAL optional.
        /// True if overloaded.
        /// </summary>
        public IMachineInput<bool> Drill1Overload { get; private set; }

        public IMachineInput<bool> Drill2Purged { get; private set; }

        public IMachineInput<bool> Drill2Overload { get; private set; }

        public IReadOnlyList<DrillStationBinding> Drills { get; private set; }

        public DrillHalComponent(MachineHalGuiCompConfig config) : base(ComponentName, true, null)
        {
            // Directions match the configuration's gui-drill pins: Out pins are written from here
            // and sent to HAL, In pins take the values HAL reports.
            DrillEnable = new HalBitOutput(AddBitPin("enable", HalPinDirection.Out));
            UserPurgeTarget = new HalInt32Output(AddS32Pin("user-purge-target", HalPinDirection.Out));
            UserOverride = new HalBitInput(AddBitPin("user-in", HalPinDirection.In), false);

            // Discover how many drills to create.
            var drills = new List<DrillStationBinding>();
            // Drills are checked in ascending order, so Drills stays sorted by drill number, but
            // gaps are allowed. With only drills 1 and 3 configured, Drills[1] is drill 3.
            if (HasDrill(config, 1))
            {
                // These properties stay null when drill 1 is absent from the configuration.
                Drill1Purged = new HalBitInput(AddBitPin("drill1-purged", HalPinDirection.In), false);
                Drill1Overload = new HalBitInput(AddBitPin("drill1-overload", HalPinDirection.In), false);
                drills.Add(CreateDrillBinding(1, Drill1Purged, Drill1Overload));
            }

            if (HasDrill(config, 2))
            {
                Drill2Purged = new HalBitInput(AddBitPin("drill2-purged", HalPinDirection.In), false);
                Drill2Overload = new HalBitInput(AddBitPin("drill2-overload", HalPinDirection.In), false);
                drills.Add(CreateDrillBinding(2, Drill2Purged, Drill2Overload));
            }
            
            // Drill 3 has no named properties and is reachable only through Drills.
            if (HasDrill(config, 3))
            {
                drills.Add(CreateDrillBinding(3,
                    new HalBitInput(AddBitPin("drill3-purged", HalPinDirection.In), false),
                    new HalBitInput(AddBitPin("drill3-overload", HalPinDirection.In), false)));
            }

            Drills = drills.AsReadOnly();
        }

        /// <summary>
        /// A null config or pin list means no drills. The trailing hyphen keeps "drill1-" from
        /// matching "drill12-enable". The match ignores case.
        /// </summary>
        private static bool HasDrill(MachineHalGuiCompConfig config, int drillNumber)
            => config?.Pins?.Any(x => x.Name.Value.StartsWith($"drill{drillNumber}-", StringComparison.OrdinalIgnoreCase)) ?? false;

        /// <summary>
        /// These pin names must keep the "drillN-" prefix that HasDrill looks for in the
        /// configuration.
        /// </summary>
        private DrillStationBinding CreateDrillBinding(int drillNumber, IMachineInput<bool> purged, IMachineInput<bool> overload)
            => new DrillStationBinding(drillNumber,
                new HalBitInput(AddBitPin($"drill{drillNumber}-enable", HalPinDirection.In), false),
                purged,
                overload,
                userPurgeActive: new HalBitInput(AddBitPin($"drill{drillNumber}-user-purge-active", HalPinDirection.In), false),
                motionLiftActive: new HalBitInput(AddBitPin($"drill{drillNumber}-motion-lift-active", HalPinDirection.In), false),
                effectiveLiftCommand: new HalBitInput(AddBitPin($"drill{drillNumber}-effective-lift-cmd", HalPinDirection.In), false));

        private HalPin AddBitPin(string name, HalPinDirection direction)
        {
            var result = new HalPin(name, HalValueType.Bit, direction);
            AddHalPin(result);
            return result;
        }

        private HalPin AddS32Pin(string name, HalPinDirection direction)
        {
            var result = new HalPin(name, HalValueType.S32, direction);
            AddHalPin(result);
            return result;
        }
    }
}
