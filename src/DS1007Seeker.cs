/*
 * Configures the smart seeker for DS1007 boards. The constructor registers the "DS1007" variant
 * and its capabilities. The properties supply the DS1007 type strings, product family, cluster
 * type and default names. ValidateAssignment checks that every child of an assignment carries the
 * address data the chosen mode needs.
 */
using torneTec.Common.CorePlatformManagement.Operations;
using torneTec.Common.CorePlatformManagement.Operations.Platform;
using torneTec.Common.ProductApis.VeosSimulationAccess;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using System.Collections.Generic;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Implement a seeker for DS1007 devices.
    /// </summary>
    /// <seealso cref="SmartSeeker" />
    public sealed class DS1007Seeker : SmartSeeker
    {
        private const string ProcessorPrefix = "CPU_";

        public DS1007Seeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
        : base(platformType, typeDescription, pom, name)
        {
            // Each variant maps to its own capability dictionary; this one holds only the
            // HasWakeOnLan entry.
            Dictionary<string, object> capabilities = new Dictionary<string, object>();
            capabilities["HasWakeOnLan"] = 0;
            SupportedPlatformVariants["DS1007"] = capabilities;
        }

        protected override string PlatformTypeToDSNumber
        {
            get
            {
                return PlatformManagementPlatformTypes.DS1007;
            }
        }
        protected override ProductFamily ProductFamily
        {
            get
            {
                return ProductFamily.DS1007Family;
            }
        }
        protected override string ClusterPlatformType
        {
            get
            {
                return PlatformManagementPlatformTypes.DS1007CLUSTER;
            }
        }

        protected override string DefaultProcessingUnitName
        {
            get
            {
                return "DS1007 Processor Board";
            }
        }

        /// <summary>
        /// Returns false as soon as one child lacks the data for the mode. By IP address, a child
        /// fails only when its IP address, board name and alias name are all empty. By MAC address,
        /// it fails when its MAC address is empty. Other modes, and an info with no children, pass.
        /// </summary>
        protected override bool ValidateAssignment(AssignmentMode mode, IPlatformRegisterInfo regInfoToAssing)
        {
            bool returnValue = true;
            foreach (IPlatformRegisterInfo child in regInfoToAssing.Children)
            {
                if (mode == AssignmentMode.ByIpAddress)
                {
                    if (!(string.IsNullOrEmpty(child.IPAddress) && string.IsNullOrEmpty(child.BoardName) && string.IsNullOrEmpty(child.AliasName)))
                    {
                        continue;
                    }
                    returnValue = false;
                    break;
                }
                else if (mode == AssignmentMode.ByMacAddress)
                {
                    if (string.IsNullOrEmpty(child.MACAddress))
                    {
                        returnValue = false;
                        break;
                    }
                }
            }
            return returnValue;
        }

        protected override string DefaultPlatformName
        {
            get
            {
                // The name server's default name for this platform type is returned in lower case.
                return PlatformObjectManager.PlatformNameServer.GetDefaultName(ProvidedPlatformType).ToLower();
            }
        }
    }
}
