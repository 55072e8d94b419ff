namespace Bellefen.Core
{
    /// <summary>
    /// Where the controller keeps the EtherCAT master configurations it can start, relative to its
    /// file service root.
    /// </summary>
    public class EthercatRemoteConfig
    {
        public const string DefaultConfigDir = "ethercat";

        public EthercatRemoteConfig(string configDir = DefaultConfigDir)
        {
            ConfigDir = string.IsNullOrWhiteSpace(configDir) ? DefaultConfigDir : configDir.Trim('/');
        }

        public string ConfigDir { get; }
    }
}
