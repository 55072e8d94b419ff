namespace Solsarel.Cnc.Core.Settings
{
    using System;

    /// <summary>
    /// Keeps settings objects by type in named scopes (null is the global scope), loads them from
    /// and saves them to their .jdso files.
    /// </summary>
    public interface ISettingsManager
    {
        /// <summary>Root folder of per-user settings, ending with a separator.</summary>
        string PerUserRootPath { get; }

        /// <summary>Root folder of per-machine settings, ending with a separator.</summary>
        string PerMachineRootPath { get; }

        /// <summary>Creates a scope; it must exist before types or objects are registered in it.</summary>
        void RegisterSettingsScope(string scopeName);

        /// <summary>Registers a settings type in a scope and loads its stored object, if any.</summary>
        void RegisterSettingsObjectType(Type type, string scopeName = null);

        /// <summary>
        /// The object of that type in the given scope, or with no scope given in any scope; null
        /// when none is held.
        /// </summary>
        SettingsObject GetSettingsObject(Type type, string forceScopeName = null);

        /// <summary>Holds the object in the scope, saves it and saves it again on each change.</summary>
        void AddSettingsObject(SettingsObject settings, string scopeName = null);

        /// <summary>Stops holding and saving the object; its file is left in place.</summary>
        void RemoveSettingsObject(SettingsObject settings, string scopeName = null);

        /// <summary>Writes the object to the given file; false when it could not be written.</summary>
        bool SaveSettingAs(SettingsObject settings, string path);
    }
}
