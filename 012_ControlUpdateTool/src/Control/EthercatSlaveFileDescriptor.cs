/*
 * Describes one EtherCAT slave firmware file: the manufacturer and device ids it targets, its
 * version and FoE password, its local path, and whether the slave is moved to BOOT before the
 * write and to INIT after it. EthercatUpdater matches reporting slaves against these entries by id
 * and builds its remote commands from the remaining fields.
 */
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using System;

namespace ControlUpdateTool.Control
{
    public class EthercatSlaveFileDescriptor
    {
        /// <summary>
        /// Returns an empty string instead of throwing when Version is null.
        /// </summary>
        public string VersionString => GetVersionString();
        public VersionTuple Version { get; }
        public string LocalFilePath { get; }
        public string ManufacturerId { get; }
        public string FoePassword { get; }
        public string EthercatFilename { get; }
        public string DeviceId { get; }
        public bool RequiresBoot { get; }
        public bool RequiresBootToInit { get; }
        /// <summary>
        /// The updater multiplies this by 1000 to build the pause after each write.
        /// </summary>
        public int RebootDelaySeconds { get; }

        public EthercatSlaveFileDescriptor(string manufacturerId, string deviceId, string foePassword, VersionTuple version, string localFilePath, string ethercatFilename, bool requiresBoot, bool requiresBootToInit, int rebootDelaySeconds)
        {
            ManufacturerId = manufacturerId;
            DeviceId = deviceId;
            FoePassword = foePassword;
            LocalFilePath = localFilePath;
            Version = version;
            EthercatFilename = ethercatFilename;  //may be null if the default name should be allowed
            RequiresBoot = requiresBoot;
            RequiresBootToInit = requiresBootToInit;
            RebootDelaySeconds = rebootDelaySeconds;
        }

        string GetVersionString()
        {
            if (Version is null) return string.Empty;
            return Version.VersionString;
        }

        /// <summary>
        /// Two null versions count as equal, and a null other always gives false.
        /// </summary>
        public bool VersionsEqual(EthercatSlaveFileDescriptor other)
        {
            if (other is null) return false;

            if (Version is null)
            {
                if (other.Version is not null) return false;   //one is null, the other isn't
            }
            else
            {
                if (!Version.IsEqual(other.Version)) return false;
            }
            return true;
        }

        /// <summary>
        /// Ids and password are compared as exact, case-sensitive strings. A null other returns
        /// false through VersionsEqual before any of its fields is read.
        /// </summary>
        public bool IsEqual(EthercatSlaveFileDescriptor other)
        {
            if (!VersionsEqual(other)) return false;
            if (ManufacturerId != other.ManufacturerId) return false;
            if (DeviceId != other.DeviceId) return false;
            if (FoePassword != other.FoePassword) return false;
            // Null and empty paths count as the same, e.g. null against "" returns true, while
            // null against "a.bin" falls through to the next line and returns false.
            if (string.IsNullOrEmpty(LocalFilePath) && string.IsNullOrEmpty(other.LocalFilePath)) return true;
            if (LocalFilePath is null) return false;
            return LocalFilePath.CompareLowerNoWhitespace(other.LocalFilePath);
        }
    }
}
