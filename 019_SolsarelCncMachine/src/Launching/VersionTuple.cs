/*
 * Holds an immutable three-part version. Json.NET serializes only Major, Minor and Build, while
 * VersionString is derived from them. IsNewerThan and IsEqual treat a null argument as neither
 * newer nor equal.
 */
using Newtonsoft.Json;

namespace Solsarel.Cnc.Machine.Launching
{
    [JsonObject(MemberSerialization.OptIn)]
    public class VersionTuple
    {
        public string VersionString
        {
            get { return GetVersionString(); }
        }

        [JsonProperty]
        public int Major { get; }

        [JsonProperty]
        public int Minor { get; }

        [JsonProperty]
        public int Build { get; }

        public VersionTuple(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// The parts are compared in order, and the first difference decides: 2.0.0 is newer than
        /// 1.9.9, while 1.2.3 is not newer than itself.
        /// </summary>
        public bool IsNewerThan(VersionTuple other)
        {
            if (other == null) return false;

            if (Major > other.Major) return true;
            if (Major < other.Major) return false;

            if (Minor > other.Minor) return true;
            if (Minor < other.Minor) return false;

            return Build > other.Build;
        }

        public bool IsEqual(VersionTuple other)
        {
            if (other == null) return false;

            return Major == other.Major && Minor == other.Minor && Build == other.Build;
        }

        private string GetVersionString()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Build);
        }
    }
}
