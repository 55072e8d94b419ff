/*
 * Holds application-wide services and state in one mutable object that callers fill in through
 * public setters. Only LocalServiceScope is created up front; every other property starts null
 * until something assigns it.
 */
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core.Clipboard;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Core.Dialog;
using Solsarel.Mint.Updating;

namespace Solsarel.Mint.Scopes
{
    public class RootScope
    {
        public SettingsManager ApplicationSettings { get; set; }

        public ISchedulerProvider SchedulerProvider { get; set; }

        public ITranslationProvider Translator { get; set; }

        public IUnitDetailProvider UnitProvider { get; set; }

        public EditingVmCommonServices EditingVmCommonServices { get; set; }

        /// <summary>
        /// Created eagerly, unlike the other scopes, so it is usable before any setup code runs.
        /// </summary>
        public LocalServiceScope LocalServiceScope { get; set; } = new LocalServiceScope();

        public MintMachineMenuScope GlobalMenus { get; set; }

        public RemoteFileRepository FileRepository { get; set; }
        public RemoteMachine RemoteMachine { get; set; }
        public ControlFirmwareDescriptor RemoteControlConfig { get; set; }
        public string ConfigurationDirectoryPath { get; set; }

        public IDialogService DialogService { get; set; }
        public IClipboardService ClipboardService { get; set; }

        public MachineConfigScope MachineConfigScope { get; set; }

        /// <summary>
        /// Stays null until a remote service scope is assigned; readers must allow for that.
        /// </summary>
        public RemoteServiceScope RemoteServiceScope { get; set; } = null;
        public MintUpdateManager UpdateManager { get; set; } = null;
    }
}
