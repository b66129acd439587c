using System.Collections.Generic;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Decides whether a registered PHS board is the one an assignment asks for. What is compared
    /// depends on the assignment mode given at construction.
    /// </summary>
    /// <seealso cref="IEqualityComparer{T}" />
    public sealed class PlatformRegisterInfoComparer : IEqualityComparer<IPlatformRegisterInfo>
    {
        private AssignmentMode assignmentMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformRegisterInfoComparer"/> class.
        /// </summary>
        /// <param name="mode">The assignment mode.</param>
        public PlatformRegisterInfoComparer(AssignmentMode mode)
        {
            assignmentMode = mode;
        }

        /// <summary>
        /// Determines whether the registered board <paramref name="x"/> matches the board the
        /// assignment <paramref name="y"/> asks for.
        /// </summary>
        /// <param name="x">The registered board.</param>
        /// <param name="y">The board of the assignment.</param>
        /// <returns><c>true</c> if the boards match in the assignment mode; otherwise, <c>false</c>.</returns>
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

            switch (assignmentMode)
            {
                case AssignmentMode.AssignIdentical:
                    return Equals(x.SerialNumber, y.SerialNumber);
                case AssignmentMode.AssignEqual:
                    return EqualBoardNameOrPort(x, y);
                case AssignmentMode.Static:
                    return x.PortAddress == y.PortAddress && EqualNetClient(x, y);
                case AssignmentMode.UseEqualPlatform:
                    // Net-connected boards are found by the address of their net box.
                    return x.ConnectionType == InterfaceConnectionType.NetConnected ? EqualNetClient(x, y) : EqualBoardNameOrPort(x, y);
                case AssignmentMode.UseImmediatelyAvailable:
                    return true;
                default:
                    return false;
            }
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

        private static bool EqualBoardNameOrPort(IPlatformRegisterInfo x, IPlatformRegisterInfo y)
        {
            // The board name decides when the assignment names one, the port address otherwise.
            return string.IsNullOrEmpty(y.BoardName) ? x.PortAddress == y.PortAddress : Equals(x.BoardName, y.BoardName);
        }

        private static bool EqualNetClient(IPlatformRegisterInfo x, IPlatformRegisterInfo y)
        {
            return x.ConnectionType != InterfaceConnectionType.NetConnected || Equals(x.IPAddress, y.IPAddress);
        }
    }
}
