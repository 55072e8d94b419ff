/*
 * Describes the lcec_conf HAL module instance "lcec_conf0" that MachineEthercatConfig lists as a
 * dependency. It adds no functions and has no dependencies of its own. Its only output is the
 * newinst line that points the module at the machine-ec.xml file.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using System;
using System.Collections.Generic;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    public class MachineEthercatConfigModuleConfig : IHalInstancedModule
    {
        #region Public Fields

        /// <summary>
        /// Written into the newinst line exactly as given, with no directory added.
        /// </summary>
        public const string MachineEthercatConfigFileName = "machine-ec.xml";

        #endregion Public Fields

        #region Public Properties

        public string ModuleName => "lcec_conf";
        public string InstancePrefix => InstanceName;
        public string InstanceName => "lcec_conf0";
        public IniTitledProperty<string> Configuration { get; }

        public IEnumerable<MachineHalFunctConfig> Functions => funcs_;
        private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();

        public IEnumerable<Type> Depends => depends_;
        private readonly List<Type> depends_ = new List<Type>();

        #endregion Public Properties

        #region Constructor

        public MachineEthercatConfigModuleConfig()
        {
        }

        #endregion

        #region Public Methods

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // The opts argument is ignored, and the module name is written literally rather than
            // taken from ModuleName. The output is "newinst lcec_conf lcec_conf0 --
            // config=machine-ec.xml".
            sb.AppendUnixLine($"newinst lcec_conf {InstanceName} -- config={MachineEthercatConfigFileName}");
        }

        public string GetInstanceName(object arg)
        {
            return InstanceName;
        }

        #endregion Public Methods
    }
}
