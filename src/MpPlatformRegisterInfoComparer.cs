using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Decides whether two multiprocessor system infos describe the same system: the same type and
    /// connection type, and members that match one to one, in any order.
    /// </summary>
    public sealed class MpPlatformRegisterInfoComparer : IEqualityComparer<IPlatformRegisterInfo>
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

            // Each member of y takes one member of x that matches it; a member of x is taken once.
            SimpleRegisterInfoComparer memberComparer = new SimpleRegisterInfoComparer();
            List<IPlatformRegisterInfo> unmatched = new List<IPlatformRegisterInfo>(x.Children);
            foreach (IPlatformRegisterInfo member in y.Children)
            {
                IPlatformRegisterInfo match = unmatched.FirstOrDefault(z => memberComparer.Equals(z, member));
                if (match == null)
                {
                    return false;
                }

                unmatched.Remove(match);
            }

            return unmatched.Count == 0;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(IPlatformRegisterInfo obj)
        {
            if (obj.PlatformType != null)
            {
                return obj.PlatformType.GetHashCode();
            }

            return 0;
        }
    }
}
