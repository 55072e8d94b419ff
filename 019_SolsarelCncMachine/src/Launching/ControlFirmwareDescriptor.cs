/*
 * Describes a controller firmware build by its controller version, the torch interface version it
 * requires and a target architecture, and decides whether two such descriptors match. The checks
 * nest: ControlVersionsEqual compares only the controller version, VersionsEqual adds the torch
 * interface version, and IsEqual adds the architecture. Each returns false as soon as one part
 * differs. A null version on this side matches only a null version on the other side.
 */
using Solsarel.Core;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Machine.Launching
{
    /// <summary>
    /// The three properties have no setters, so Json.NET can only fill them through the
    /// constructor, matching its parameter names to the property names.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ControlFirmwareDescriptor
    {
        /// <summary>
        /// The wildcard string for any architecture
        /// </summary>
        public const string ANY_ARCH_STR = "any";

        public VersionTuple ControllerVersion { get; }

        public VersionTuple RequiredTorchInterfaceVersion { get; }

        public string Architecture { get; }

        public ControlFirmwareDescriptor(VersionTuple controllerVersion, VersionTuple requiredTorchInterfaceVersion, string architecture)
        {
            ControllerVersion = controllerVersion;
            RequiredTorchInterfaceVersion = requiredTorchInterfaceVersion;
            Architecture = architecture;
        }

        public bool VersionsEqual(ControlFirmwareDescriptor other)
        {
            if (other == null)
            {
                return false;
            }

            if (!ControlVersionsEqual(other))
            {
                return false;
            }

            // A null torch version and a non-null one never match. When this side has a version,
            // VersionTuple.IsEqual decides, including when the other side's version is null.
            if (RequiredTorchInterfaceVersion == null)
            {
                if (other.RequiredTorchInterfaceVersion != null)
                {
                    return false;
                }
            }
            else
            {
                if (!RequiredTorchInterfaceVersion.IsEqual(other.RequiredTorchInterfaceVersion))
                {
                    return false;
                }
            }

            return true;
        }

        public bool ControlVersionsEqual(ControlFirmwareDescriptor other)
        {
            if (other == null)
            {
                return false;
            }

            // Check controller version
            if (ControllerVersion == null)
            {
                if (other.ControllerVersion != null)
                {
                    return false;
                }
            }
            else
            {
                if (!ControllerVersion.IsEqual(other.ControllerVersion))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only this side's architecture is tested against ANY_ARCH_STR. The other side's "any"
        /// goes through the ordinary comparison with this side's string, so a.IsEqual(b) and
        /// b.IsEqual(a) can differ.
        /// </summary>
        public bool IsEqual(ControlFirmwareDescriptor other)
        {
            if (other == null)
            {
                return false;
            }

            if (!VersionsEqual(other))
            {
                return false;
            }

            // Check architecture
            if (string.IsNullOrEmpty(Architecture) && string.IsNullOrEmpty(other.Architecture))
            {
                // Both empty - equal
                return true;
            }

            if (Architecture != null)
            {
                if (Architecture.CompareLowerNoWhitespace(ANY_ARCH_STR))
                {
                    return true;
                }

                // Do not compare with this architecture or with the other's architecture
                // being the "any"
                return Architecture.CompareLowerNoWhitespace(other.Architecture);
            }

            // Reached only when this architecture is null and the other's is not empty.
            return false;
        }
    }
}
