namespace Solsarel.Cnc.Core.Settings
{
    /// <summary>
    /// How a settings object says it is kept. <see cref="SettingsManager"/> writes every kind to
    /// its own .jdso file as soon as the object announces a change.
    /// </summary>
    public enum SettingPersistanceType
    {
        File,
        Local,
        Global,
        Machine,
        Persistant,
        Source,
        WriteThrough,
        Database,
    }
}
