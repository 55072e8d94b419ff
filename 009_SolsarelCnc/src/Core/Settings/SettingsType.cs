namespace Solsarel.Cnc.Core.Settings
{
    /// <summary>
    /// Whose settings these are, which decides the root folder of their file: per-component
    /// settings live under <see cref="ISettingsManager.PerMachineRootPath"/>, all others under
    /// <see cref="ISettingsManager.PerUserRootPath"/>. The other names are the spellings callers
    /// use for one of the two.
    /// </summary>
    public enum SettingsType
    {
        /// <summary>Kept per user of this computer.</summary>
        LocalUser = 0,
        User = LocalUser,
        Local = LocalUser,
        Application = LocalUser,
        Other = LocalUser,

        /// <summary>Kept once for this computer, shared by its users.</summary>
        PerComponent = 1,
        Machine = PerComponent,
        System = PerComponent,
        Group = PerComponent,
    }
}
