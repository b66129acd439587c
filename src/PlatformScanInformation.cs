using System;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// This is a helper class, that provides platform information from a ScanPlatform call.
    /// </summary>
    internal class PlatformScanInformation : IPlatformScanInformation
    {
        /// <summary>
        /// Instances are created only within this assembly; every property starts null and is
        /// filled by the scanning code, so readers must treat any field as possibly unset.
        /// </summary>
        internal PlatformScanInformation()
        {

        }

        /// <summary>
        /// Gets or sets the Alias name.
        /// </summary>
        /// <value>
        /// The Alias name.
        /// </value>
        public string AliasName { get; set; }
        /// <summary>
        /// Gets or sets the board name.
        /// </summary>
        /// <value>
        /// The board name.
        /// </value>
        public string BoardName { get; set; }
        /// <summary>
        /// Gets or sets the IP address, if the platform is network based.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>
        public string IPAddress { get; set; }
        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Gets or sets the media access address (MAC), if this is a network platform.
        /// </summary>
        /// <value>
        /// The media access address.
        /// </value>
        public string MACAddress { get; set; }
        /// <summary>
        /// Gets or sets the name of the system.
        /// </summary>
        /// <value>
        /// The name of the system.
        /// </value>
        public string SystemName { get; set; }
        /// <summary>
        /// Gets or sets the DS number.
        /// </summary>
        /// <value>
        /// The DS number.
        /// </value>
        public string DSNumber { get; set; }
        /// <summary>
        /// Gets or sets the installation path of the platform, if applicable.
        /// </summary>
        /// <value>
        /// The installation path.
        /// </value>
        public string InstallationPath { get; set; }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; }
    }
}
