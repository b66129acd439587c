using System.Collections.Generic;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Decides whether a member of a registered multiprocessor system is the member an assignment
    /// asks for: by serial number or by port address, as the assignment mode says.
    /// </summary>
    public sealed class MpMemberAssignmentRegisterInfoComparer : IEqualityComparer<IPlatformRegisterInfo>
    {
        private AssignmentMode assignmentMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="MpMemberAssignmentRegisterInfoComparer"/> class.
        /// </summary>
        /// <param name="mode">The assignment mode of the multiprocessor system.</param>
        public MpMemberAssignmentRegisterInfoComparer(AssignmentMode mode)
        {
            assignmentMode = mode;
        }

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

            if (!Equals(x.PlatformType, y.PlatformType))
            {
                return false;
            }

            if (assignmentMode == AssignmentMode.SerialNumberMode)
            {
                return Equals(x.SerialNumber, y.SerialNumber);
            }

            if (assignmentMode == AssignmentMode.PortAddressMode)
            {
                return x.PortAddress == y.PortAddress;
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
            if (obj.PlatformType != null)
            {
                return obj.PlatformType.GetHashCode();
            }

            return 0;
        }
    }
}
