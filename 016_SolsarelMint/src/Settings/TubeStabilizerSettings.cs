/*
 * Holds a single enable flag. enabled_ needs no initializer because a bool field already starts
 * false, which matches DEFAULT_ENABLE and the declared default.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class TubeStabilizerSettings : SettingsObject
    {
        const bool DEFAULT_ENABLE = false;

        bool enabled_;
        [DefaultValue(DEFAULT_ENABLE)]
        public bool Enabled
        {
            get => enabled_;
            set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }

        public TubeStabilizerSettings()
        {
            Version = 2;

            PersistanceType = SettingPersistanceType.Local;
            Type = SettingsType.User;
            Name = "tube-stab";
        }
    }
}
