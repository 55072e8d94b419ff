/*
 * Holds one ToolChangerConfig and raises PropertyChanged only when a different value is assigned.
 * ToolChangerSettingsSynchronizer writes the controller's config into it.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Xml.Serialization;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class ToolChangerSettings : SettingsObject
    {
        ToolChangerConfig config_;
        public ToolChangerConfig Config
        {
            get => config_;
            set => this.RaiseAndSetIfChanged(ref config_, value);
        }

        /// <summary>
        /// Config is not set here, so it stays unset until the synchronizer or a loader assigns it.
        /// </summary>
        public ToolChangerSettings()
        {
            Version = 2;

            Category = "machine";
            PersistanceType = SettingPersistanceType.Local;
            Type = SettingsType.User;
            Name = "toolchanger";
        }
    }
}
