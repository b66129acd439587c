using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.CorePlatformManagement.Operations;
using torneTec.Common.CorePlatformManagement.Operations.Platform;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// This class is derived from the base class <see cref="SmartSeeker"/> 
    /// and search for Scalexio platforms and supports several methods to assign platforms. 
    /// </summary>
    /// <seealso cref="SmartSeeker" />
    public class ScalexioSeeker : SmartSeeker
    {
        /// <summary>
        /// Default unit names returned by DefaultProcessingUnitName, chosen from the DS number.
        /// </summary>
        private string nameDefaultRTPC = "SCALEXIO Real-Time PC";
        private string nameDefaultDS6001 = "DS6001";
        private string nameDefaultDS2511 = "DS2511";

        /// <summary>
        /// DS numbers matched case-insensitively against DsNumber to choose a default name.
        /// </summary>
        private string dsNumberSCALEXIO_RTPC = "DSx86_32";
        private string dsNumberSCALEXIO_DS2511 = "DS2511";

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalexioSeeker"/> class.
        /// </summary>
        /// <param name="platformType">Type of the platform.</param>
        /// <param name="typeDescription">A Description for the type.</param>
        /// <param name="pom">The platform object manager.</param>
        /// <param name="name">The /Scalexio/ name, e.g. DS6361.</param>
        public ScalexioSeeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
            :base(platformType, typeDescription, pom, name)
        {
            var rtpcCapabilities = new Dictionary<string, object>();
            // A value of 0 marks the variant as not supporting wake-on-LAN magic packets.
            rtpcCapabilities["HasWakeOnLan"] = 0; // no magic packet support;

            // Entries added here extend the variant table of the base seeker keyed by DS number.
            SupportedPlatformVariants[dsNumberSCALEXIO_RTPC] = rtpcCapabilities; // only used as a filter;

            var ds6001Capabilities = new Dictionary<string, object>();
            ds6001Capabilities["Icons"] = "100;100;107;106";
            ds6001Capabilities["HasWakeOnLan"] = 0; // no magic packet support;

            SupportedPlatformVariants["DS6001"] = ds6001Capabilities; // only used as a filter;
        }

        /// <summary>
        /// Gets the platform type to DS number.
        /// </summary>
        /// <value>
        /// The platform type any DS number mapping table.
        /// </value>
        protected override string PlatformTypeToDSNumber
        {
            get
            {
                return dsNumberSCALEXIO_RTPC;  // only used as a filter;
            }
        }

        /// <summary>
        /// Gets the product family.
        /// </summary>
        /// <value>
        /// A member of the <see cref="ProductFamily">ProductFamily</see> enumeration.
        /// </value>
        protected override ProductFamily ProductFamily
        {
            get
            {
                return ProductFamily.Scalexio;
            }
        }

        /// <summary>
        /// Gets the type of the cluster platform that this seeker can assign.
        /// </summary>
        /// <value>
        /// The type of the cluster platform.
        /// </value>
        protected override string ClusterPlatformType
        {
            get
            {
                return PlatformManagementPlatformTypes.SCALEXIOCLUSTER;
            }
        }

        /// <summary>
        /// Gets the default name of the platform if nothing else is defined.
        /// </summary>
        /// <value>
        /// The default name of the processing unit.
        /// </value>
        protected override string DefaultProcessingUnitName
        {
            get
            {
                // Any DS number other than the RTPC or DS2511 values falls back to the DS6001
                // name; a null DS number gives the RTPC name.
                string puName = nameDefaultDS6001;
                if (DsNumber == null)
                {
                    puName = nameDefaultRTPC;
                }

                // ToUpper on both sides makes the match case-insensitive, e.g. "dsx86_32" selects
                // the RTPC name.
                if (DsNumber != null && DsNumber.ToUpper().Equals(dsNumberSCALEXIO_RTPC.ToUpper()))
                {
                    puName = nameDefaultRTPC;
                }

                if (DsNumber != null && DsNumber.ToUpper().Equals(dsNumberSCALEXIO_DS2511.ToUpper()))
                {
                    puName = nameDefaultDS2511;
                }

                return puName;
            }
        }

        /// <summary>
        /// Validates the asssignment.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="regInfoToAssing">The register information to assing.</param>
        /// <returns>true, if assignment is possible, false otherwise.</returns>
        protected override bool ValidateAssignment(AssignmentMode mode, IPlatformRegisterInfo regInfoToAssing)
        {
            // With no children, or with a mode other than ByIpAddress or ByMacAddress, the
            // assignment is always accepted.
            bool retVal = true;
            foreach (var regInfo in regInfoToAssing.Children)
            {
                if (mode == AssignmentMode.ByIpAddress)
                {
                    // By IP address, a child passes if it has an IP address, a board name or an
                    // alias; the first child with none of these rejects the assignment.
                    if (!string.IsNullOrEmpty(regInfo.IPAddress)  || 
                        !string.IsNullOrEmpty(regInfo.BoardName)  ||
                        !string.IsNullOrEmpty(regInfo.AliasName))
                    {
                        continue;
                    }

                    retVal = false;
                    break;
                }
                else
                {
                    if (mode == AssignmentMode.ByMacAddress)
                    {
                        // By MAC address, every child needs a non-empty MAC address.
                        if (!string.IsNullOrEmpty(regInfo.MACAddress))
                        {
                            continue;
                        }

                        retVal = false;
                        break;
                    }
                }
            }

            return retVal;
        }
    }
}
