/*
 * Gathers the providers and component list shared across a machine configuration and works out
 * which HAL instance name serves a GPIO pin or the torch interface. When an EtherCAT provider is
 * set, GPIO lookup picks an EtherCAT slave among Components and returns "<provider
 * instance>.<slave id>". Otherwise it asks the stepgen provider. The torch lookup checks the two
 * providers in the reverse order. CS1000 slaves report IsEnabled only after their AppendIniData
 * has run, so that call has to come before any lookup that names a slave.
 */
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public class MachineConfigCommonComponents
    {
        public HalModuleWrapper StepgenProvider
        {
            get;
            set;
        }

        public HalModuleWrapper OptionalTorchInterface
        {
            get;
            set;
        }

        public MachineAxisConfig ZAxis
        {
            get;
            set;
        }

        public HalModuleWrapper EthercatProvider
        {
            get;
            set;
        }

        public HalModuleWrapper EthercatConfProvider
        {
            get;
            set;
        }

        public HalModuleWrapper RemoteEstopProvider
        {
            get;
            set;
        }

        public MachineHalGuiCompsConfig HalGuiCompProvider
        {
            get;
            set;
        }

        public MachineDeviceOutputsConfig DeviceOutputs
        {
            get;
            set;
        }

        public MachineAxesConfig Axes
        {
            get;
            set;
        }

        public IEnumerable<IMachineComponentConfig> Components
        {
            get;
            set;
        }

        /// <summary>
        /// Candidates are components that are both EtherCAT slaves and GPIO instance providers.
        /// When the pin names a slave, the first slave whose id matches is chosen, unless it is a
        /// disabled CS1000, which ends the search empty. When no slave is named, the last candidate
        /// marked as default provider wins; with none marked, the first candidate is used.
        /// </summary>
        public string GetGpioInstance(MachineGpioConfig gpioConfig)
        {
            if(this.EthercatProvider != null)
            {
                var ethercatMachines = this.Components.Where(x => x is IEthercatSlaveConfig && x is IMachineGpioInstanceProvider).Cast<IEthercatSlaveConfig>();

                IEthercatSlaveConfig m = null;
                foreach(var em in ethercatMachines)
                {
                    if(!string.IsNullOrEmpty(gpioConfig.GpioInstanceOverride.Value))
                    {
                        // Slaves whose id does not match the requested override are skipped, so
                        // they never reach the default-provider check below.
                        if(!StringExtensions.CompareLowerNoWhitespace(em.SlaveId, gpioConfig.GpioInstanceOverride.Value))
                            continue;

                        if (em is MachineCs1000Config && !(em as MachineCs1000Config).IsEnabled)
                            break;

                        m = em;
                        break;
                    }

                    // This line is reached only when the override is empty, because the override
                    // branch always either continues or breaks. The loop does not stop here, so a
                    // later default provider replaces an earlier one.
                    if (em is IMachineGpioInstanceProvider && (em as IMachineGpioInstanceProvider).IsDefaultGpioProvider)
                        m = em;
                }

                if(m == null)
                {
                    // A named slave that was not found, or was disabled, yields null.
                    // AppendHalEntry in the coolant config checks for this before wiring its net.
                    if (string.IsNullOrEmpty(gpioConfig.GpioInstanceOverride.Value))
                        m = ethercatMachines.FirstOrDefault();
                    else
                        return null;
                }

                return this.EthercatProvider.GetInstanceName(m) + "." + m.SlaveId;
            }

            return this.StepgenProvider.GetInstanceName(gpioConfig);
        }

        /// <summary>
        /// A stepgen provider takes priority here, whereas GetGpioInstance prefers EtherCAT. The
        /// fallback is the first CS1000-type component whose slave type is "cs1000" or "cs1200",
        /// compared through CompareLowerNoWhitespace.
        /// </summary>
        public string GetTorchIoInterface(MachineBtintConfig tintConfig)
        {
            if (this.StepgenProvider != null)
                return this.StepgenProvider.GetInstanceName(tintConfig);

            var mObj = this.Components.FirstOrDefault(x =>
            {
                if (x is MachineCs1000Config)
                {
                    var cs = x as MachineCs1000Config;
                    if (StringExtensions.CompareLowerNoWhitespace(cs.SlaveTypeProp.Value, "cs1000") || StringExtensions.CompareLowerNoWhitespace(cs.SlaveTypeProp.Value, "cs1200"))
                        return true;
                }

                return false;
            });

            var m = mObj as IEthercatSlaveConfig;

            return this.EthercatProvider.GetInstanceName(m) + "." + m.SlaveId;
        }
    }
}
