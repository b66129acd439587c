using System.Collections.Generic;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// This class implements an simple comparer, that compares communication information of IPlatformRegisterInfo instances.
    /// Meaning as soon as there a single mismatches, two instances are considered as different.
    /// </summary>
    /// <seealso cref="IEqualityComparer{T}" />
    public sealed class SimpleRegisterInfoComparer : IEqualityComparer<IPlatformRegisterInfo>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">Instance obect to compare.</param>
        /// <param name="y">Target object to compare.</param>
        /// <returns>
        ///   <c>true</c> if the specified objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(IPlatformRegisterInfo x, IPlatformRegisterInfo y)
        {
            // Two nulls are equal; one null against an instance is not.
            if (x == null || y == null)
            {
                return x == y;
            }

            if (!Equals(x.PlatformType, y.PlatformType) || x.ConnectionType != y.ConnectionType)
            {
                return false;
            }

            // Network addresses are compared only for online records; an address missing on either
            // side is not treated as a mismatch.
            if (x.ConnectionType == InterfaceConnectionType.OnLine)
            {
                // MAC addresses compare case-insensitively, e.g. "AA-BB" equals "aa-bb", while IP
                // addresses compare exactly.
                if (!string.IsNullOrEmpty(x.MACAddress) && !string.IsNullOrEmpty(y.MACAddress) && !Equals(x.MACAddress.ToLower(), y.MACAddress.ToLower()))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(x.IPAddress) && !string.IsNullOrEmpty(y.IPAddress) && !Equals(x.IPAddress, y.IPAddress))
                {
                    return false;
                }
            }

            // Port address must always match, whatever the connection type.
            if (!Equals(x.PortAddress, y.PortAddress))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(x.BoardName) && !string.IsNullOrEmpty(y.BoardName) && !Equals(x.BoardName, y.BoardName))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(x.SerialNumber) && !string.IsNullOrEmpty(y.SerialNumber) && !Equals(x.SerialNumber, y.SerialNumber))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(IPlatformRegisterInfo obj)
        {
            // Hashes only the platform type so records that compare equal with differing optional
            // fields still land in the same bucket.
            if (obj.PlatformType != null)
            {
                return obj.PlatformType.GetHashCode();
            }

            return 0;
        }
    }
}
