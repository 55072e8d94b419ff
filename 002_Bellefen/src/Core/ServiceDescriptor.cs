/*
 * Describes one discovered service: its host, the identifiers taken from TXT data, the announced
 * URI, and a copy of that URI with the host replaced by an address. Equality and hashing rest on
 * identifiers only, so two descriptors for the same service compare equal even when other fields
 * differ.
 */
namespace Bellefen.Core
{
    using System;

    public class ServiceDescriptor : IEquatable<ServiceDescriptor>
    {
        public string Hostname { get; internal set; }
        public string IPAddress { get; internal set; }
        public string HostUuid { get; internal set; }
        public string Type { get; internal set; }
        public string Name { get; internal set; }
        public string Uuid { get; internal set; }
        public string Uri { get; internal set; }
        public string ResolvedUri { get; internal set; }
        public int Port { get; internal set; }

        /// <summary>
        /// True when any one of these strings is non-empty. Port and Uri are not consulted.
        /// </summary>
        public bool IsResolved => !String.IsNullOrEmpty(Hostname) ||
                                  !String.IsNullOrEmpty(IPAddress) ||
                                  !String.IsNullOrEmpty(HostUuid) ||
                                  !String.IsNullOrEmpty(Type) ||
                                  !String.IsNullOrEmpty(Name) ||
                                  !String.IsNullOrEmpty(Uuid) ||
                                  !String.IsNullOrEmpty(ResolvedUri);

        public bool Equals(ServiceDescriptor other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only Type and Uuid decide equality, so two descriptors with the same pair but
            // different hosts are equal.
            return Type == other.Type && Uuid == other.Uuid;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj)) 
                return true;

            if (obj.GetType() != this.GetType()) 
                return false;

            return Equals((ServiceDescriptor) obj);
        }

        public override int GetHashCode()
        {
            // Hashing Uuid alone stays consistent with Equals, since equal descriptors share a
            // Uuid. A null Uuid throws here.
            return Uuid.GetHashCode();
        }

        public static bool operator ==(ServiceDescriptor left, ServiceDescriptor right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ServiceDescriptor left, ServiceDescriptor right)
        {
            return !Equals(left, right);
        }
    }
}
