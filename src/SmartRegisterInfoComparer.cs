/*
 * Decides whether two platform register infos describe the same platform for a given assignment
 * mode, with y treated as the description that must be found inside x. Once platform and
 * connection type agree, it compares the IP and board name or the MAC address where both sides
 * have them. For the four cluster types it matches the child lists by calling Equals recursively
 * with the same mode. Argument order matters: x may hold more children than y but not fewer.
 * GetHashCode uses only the platform type, so infos called equal share a hash.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// This class provides a smart comparer for IPlatformRegisterInfo instances, that takes all important assignment modes and their parameters into account.
    /// </summary>
    /// <seealso cref="IEqualityComparer{T}" />
    public class SmartRegisterInfoComparer : IEqualityComparer<IPlatformRegisterInfo>
    {
        /// <summary>
        /// Fixed at construction; selects which address fields Equals checks, for the node and for
        /// its children alike.
        /// </summary>
        private AssignmentMode assignmentMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartRegisterInfoComparer"/> class.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public SmartRegisterInfoComparer(AssignmentMode mode)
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
            bool retVal = true;
            // Two nulls are equal; exactly one null is not.
            if (x == null || y == null)
            {
                return x == y;
            }

            // Different platform or connection types never match, whatever the mode.
            if (!Equals(x.PlatformType, y.PlatformType) || x.ConnectionType != y.ConnectionType)
            {
                return false;
            }

            if (!Equals(x.ConnectionType, y.ConnectionType))
            {
                return false;
            }

            // Is there any assignmentmode to check?
            if (assignmentMode == AssignmentMode.NotApplicable)
            {
                // With NotApplicable the types alone decide; addresses and children are not looked
                // at.
                return true;
            }

            // Rejects an x with fewer children than y, so Equals(x, y) and Equals(y, x) can
            // differ.
            if (x.Children.Count() < y.Children.Count())
            {
                return false;
            }

            // Address checks only record a mismatch in retVal and do not return; the child
            // comparison below still decides the cluster cases. A field empty on either side is
            // skipped. IP addresses compare case-sensitively, board names ignoring case, e.g.
            // BOARD1 and board1 match.
            if (assignmentMode == AssignmentMode.ByIpAddress)
            {
                if (!string.IsNullOrEmpty(x.IPAddress) && !string.IsNullOrEmpty(y.IPAddress) && !Equals(x.IPAddress, y.IPAddress))
                {
                    retVal = false;
                }

                if (!string.IsNullOrEmpty(x.BoardName) && !string.IsNullOrEmpty(y.BoardName) && !Equals(x.BoardName.ToLower(), y.BoardName.ToLower()))
                {
                    retVal = false;
                }
            }
            else
            {
                if (assignmentMode == AssignmentMode.ByMacAddress)
                {
                    // MAC addresses are compared ignoring case, so 00:AB and 00:ab match; an empty
                    // value on either side skips the check.
                    if (!string.IsNullOrEmpty(x.MACAddress) && !string.IsNullOrEmpty(y.MACAddress) && !Equals(x.MACAddress.ToLower(), y.MACAddress.ToLower()))
                    {
                        retVal = false;
                    }
                }
            }

            // The condition reduces to y having no children. For the four cluster types, reaching
            // this point means the mode is IP or MAC, so a childless y yields false; other types
            // fall through.
            if (x.Children.Count() == 0 && y.Children.Count() == 0 || y.Children.Count() == 0)
            {
                if (x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER)
                {
                    if (assignmentMode == AssignmentMode.NotApplicable)
                    {
                        return retVal;
                    }

                    return false;
                }
            }

            // With equal child counts, each child of x must find some child of y that matches
            // under the same mode, checked by this method recursively. The loop stops at the first
            // x child without a match. Matches are not exclusive, so x children A1 and A2 may both
            // match y's A. If all match, the address result in retVal is returned.
            if (x.Children.Count() >= 0 && y.Children.Count() >= 0 && x.Children.Count() == y.Children.Count())
            {
                if (x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER ||
                x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER ||
                x.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER ||
                x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER)
                {
                    var matchOneFound = false;
                    foreach (var regInfo1 in x.Children)
                    {
                        matchOneFound = false;
                        foreach (var regInfo2 in y.Children)
                        {
                            matchOneFound = matchOneFound || Equals(regInfo1, regInfo2);
                            if (matchOneFound)
                            {
                                break;
                            }
                        }

                        if (!matchOneFound)
                        {
                            // at least the next ECU not match enough, so lets finish and say: nomatch;
                            break;
                        }
                    }

                    if (matchOneFound)
                    {
                        return retVal;
                    }

                    return false;
                }
            }

            // Reached for clusters only when x has more children than y. nCompare counts x
            // children that match some y child and must equal y's child count; e.g. x with 3
            // children and y with 2 passes when exactly 2 of x's children find a match. Two x
            // children matching the same y child count twice.
            if (x.Children.Count() >= 0 && y.Children.Count() >= 0 && x.Children.Count() >= y.Children.Count())
            {
                if (x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER)
                {
                    int nCompare = 0;
                    foreach (var regInfo1 in x.Children)
                    {
                        foreach (var regInfo2 in y.Children)
                        {
                            if(Equals(regInfo1,regInfo2))
                            {
                                ++nCompare;
                                break;
                            }
                        }
                    }

                    if (nCompare == y.Children.Count())
                    {
                        return retVal;
                    }

                    return false;
                }
            }

            if (x.Children.Count() >= 0 && y.Children.Count() >= 0)
            {
                if (x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1007CLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1202CLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.SCALEXIOCLUSTER ||
                    x.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER && y.PlatformType.ToString() == PlatformManagementPlatformTypes.DS1403CLUSTER)
                {
                    if (x.Children.Count() < y.Children.Count())
                    {
                        retVal = false;
                    }
                }
            }

            // Non-cluster types end here: the result is the address comparison alone, with
            // children counted but not compared.
            return retVal;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(IPlatformRegisterInfo obj)
        {
            // Only the platform type feeds the hash, matching the first check in Equals; a null
            // type hashes to 0, and a null obj throws NullReferenceException.
            if (obj.PlatformType != null)
            {
                return obj.PlatformType.GetHashCode();
            }

            return 0;
        }
    }
}
