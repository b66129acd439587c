using System.Collections.Generic;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Decides whether two register infos name the same platform. How strict it is depends on the
    /// assignment mode given at construction.
    /// </summary>
    class VEOSPlatformRegisterInfoComparer : IEqualityComparer<IPlatformRegisterInfo>
    {
        private AssignmentMode assignmentMode;

        public VEOSPlatformRegisterInfoComparer(AssignmentMode assignmentMode)
        {
            this.assignmentMode = assignmentMode;
        }

        public bool Equals(IPlatformRegisterInfo x, IPlatformRegisterInfo y)
        {
            // if one of them is null, just return true if both are null
            if (x == null || y == null)
            {
                // Two nulls count as equal. A null compared with a non-null value never does.
                return x == y;
            }

            if (!object.Equals(x.PlatformType, y.PlatformType))
            {
                return false;
            }

            if (x.ConnectionType != y.ConnectionType)
            {
                return false;
            }

            if (!object.Equals(x.ConnectionType, y.ConnectionType))
            {
                return false;
            }

            // if mode is assignment by platform type, then
            // only the platform type and the connection type will be compared
            if (assignmentMode == AssignmentMode.ByPlatformType)
            {
                // In ByPlatformType mode every platform of the same type and connection type
                // counts as one, whatever its address.
                return true;
            }

            // check net client in case of net
            if (x.ConnectionType == InterfaceConnectionType.NetConnection)
            {
                // Addresses are compared as strings, so a host name and its resolved IP are
                // treated as different platforms.
                if (!object.Equals(x.IPAddress, y.IPAddress))
                {
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode(IPlatformRegisterInfo obj)
        {
            if(obj.PlatformType != null)
            {
                // The hash uses only the platform type. This stays consistent with Equals in every
                // mode, because equal items always share a type.
                return obj.PlatformType.GetHashCode();
            }

            return 0;
        }
    }
}
