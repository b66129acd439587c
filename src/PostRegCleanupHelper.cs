/*
 * Removes registered SH and SCALEXIO processing-unit platforms whose port address the CLIB driver
 * no longer reports. The constructor snapshots the driver's port/serial pairs for one connection
 * type. Cleanup checks that type's registered platforms against the snapshot, destroys each
 * missing one and, where the master CLIB access still lists its port, removes it from the driver.
 * Dispose repeats the constructor's driver query and discards the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// This class is a helper class, that can unregister platforms based on what is currently available over network. 
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal class PostRegCleanupHelper : IDisposable
    {
        /// <summary>
        /// Snapshot of (port address, serial number) pairs taken at construction and materialized
        /// with ToList, so later driver changes do not alter it; only the keys are consulted.
        /// </summary>
        private IEnumerable<KeyValuePair<int, uint>> driverKnownPlatforms;
        private IPlatformObjectAccessInternal pom;
        private InterfaceConnectionType connectionType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PostRegCleanupHelper" /> class.
        /// </summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="pom">The pom.</param>
        /// <param name="msgWrapper">The MessageWrapper.</param>
        public PostRegCleanupHelper(InterfaceConnectionType connectionType, IPlatformObjectManager pom, IMessageWrapper msgWrapper)
        {
            // The cast throws InvalidCastException if the manager does not implement
            // IPlatformObjectAccessInternal.
            this.pom = (IPlatformObjectAccessInternal)pom;
            this.connectionType = connectionType;
            // OffLine selects the offline CLIB view; any other value selects online.
            var localInterfaces = this.pom.GetAvailablePlatformsFromClib(connectionType == InterfaceConnectionType.OffLine ? ConnectionType.Offline : ConnectionType.Online, true);
            driverKnownPlatforms = localInterfaces.Select(x => new KeyValuePair<int, uint>(x.PortAddress, x.SerialNumber)).ToList();
        }

        /// <summary>
        /// Cleanups registered platforms, that no longer exists in the network.
        /// </summary>
        public void Cleanup()
        {
            bool onlineMode = connectionType == InterfaceConnectionType.OnLine;

            var localPlatform = ((IPlatformObjectManager2)pom).GetRegisteredPlatforms(x => x is IPlatformRegister && ((IPlatformRegister)x).RegisterInfo.ConnectionType == connectionType && (x.ProvidedPlatformType == PlatformType.ShPlatform || x.ProvidedPlatformType == PlatformType.ScalexioProcessingUnit)).ToList();

            // A platform is dropped when no snapshot entry has its port address; serial numbers
            // are ignored. Example: snapshot ports 1 and 3, registered ports 1 and 2, so only the
            // port-2 platform is removed.
            var toRemove = localPlatform.Where(x => !driverKnownPlatforms.Any(y => y.Key == ((IPlatformRegister)x).RegisterInfo.PortAddress)).ToList();
            var clibAccessManagement = pom.GetMasterClibAccessManagement(onlineMode ? ConnectionType.Online : ConnectionType.Offline);
            // Fetched once before the loop, so every removal searches the same list.
            var infos = clibAccessManagement.GetAvailablePlatforms();

            foreach (var x in toRemove)
            {
                // Read before DestroyPlatform so its port address is at hand for the driver search
                // below.
                var regInfo = ((IPlatformRegister)x).RegisterInfo;
                ((IPlatformObjectManager2)pom).DestroyPlatform(x.PoName, true);

                var platInfo = infos.GetFirstPlatformInfo();
                // Walks the info list until GetNextPlatformInfo yields null; only the first entry
                // with the same port is unregistered, and a platform without one is only
                // destroyed.
                while (platInfo != null)
                {
                    if (platInfo.PortAddress == regInfo.PortAddress)
                    {
                        var clibAccessInstance = clibAccessManagement.CreateClibAccess("Unregister");
                        clibAccessInstance.ConnectToPlatform(platInfo);
                        clibAccessInstance.RemoveFromDriver();
                        break;
                    }

                    platInfo = infos.GetNextPlatformInfo(platInfo);
                }
            }

        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            pom.GetAvailablePlatformsFromClib(connectionType == InterfaceConnectionType.OffLine ? ConnectionType.Offline : ConnectionType.Online, true);
        }
    }
}
