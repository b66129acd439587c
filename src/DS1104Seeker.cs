/*
 * Finds DS1104 boards through the platform object manager's clib access and turns each one into a
 * register info and a platform object. Seeking on the BUS connection type gathers register infos,
 * drops the ones already registered, creates platform objects and fires the registered event.
 * Seeking recent platforms and manual registration add no boards of their own. Assignment first
 * tries the base logic; if that finds nothing, it reseeks the bus inside a read-only feature
 * transaction and then tries the base logic again.
 */
namespace torneTec.PlatformManagement.PlatformSeekers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using torneTec.InterfaceDefinitions.PlatformManagement;
    using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
    using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
    using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
    using torneTec.PlatformManagement.Automation;
    using torneTec.PlatformManagement.Foundation;
    using torneTec.PlatformManagement.Foundation.AsyncOperations;
    using torneTec.PlatformManagement.Foundation.Utils;

    /// <summary>
    /// Seeker for DS1104 platforms.
    /// </summary>
    public sealed class DS1104Seeker : PhsPlatformSeeker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DS1104Seeker" /> class.
        /// </summary>
        /// <param name="platformType">The platform type.</param>
        /// <param name="typeDescription">The type description.</param>
        /// <param name="pom">The platform object manager.</param>
        /// <param name="name">The name.</param>
        public DS1104Seeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
          : base(platformType, typeDescription, pom, name)
        {
        }

        /// <summary>
        /// Applies the new platform assignment to the platform and releases the old assignment, if any.
        /// </summary>
        /// <param name="oldAssignmentInfo">The old assignment info.</param>
        /// <param name="platform">The platform.</param>
        /// <returns></returns>
        protected override IPlatformObject ApplyPlatformAssignment(IAssignmentInfo oldAssignmentInfo, IPlatformObject platform)
        {
            // A null result means the base logic found no platform for this assignment, which is
            // what triggers the bus reseek below.
            IPlatformObject result = base.ApplyPlatformAssignment(oldAssignmentInfo, platform);
            if (result == null)
            {
                using (TransactionHelper transaction = new TransactionHelper(FeatureManager, TransactionType.FeatureReadOnly))
                {
                    // If the transaction does not start, no reseek happens, but the second base
                    // attempt below still runs.
                    if (transaction.StartTransaction())
                    {
                        // try to register the new real board, thus get a free address
                        var oldPlatformRegInfos = RegisterInfoServer.RegisteredPlatforms.Where(r => r.PlatformType == PlatformType.DS1104.ToString());
                        // Only the bus is reseeked, so a board that became visible since the first
                        // attempt can be registered before the retry.
                        SeekAvailablePlatforms(new[] { InterfaceConnectionType.BUS });
                        var newPlatformRegInfos = RegisterInfoServer.RegisteredPlatforms.Where(r => r.PlatformType == PlatformType.DS1104.ToString()).Where(x => !oldPlatformRegInfos.Contains(x));
                        // The transaction is finished with the names of the DS1104 register infos
                        // that were not in the earlier selection. If there are none, it is
                        // cancelled.
                        if (newPlatformRegInfos.Count() > 0)
                        {
                            transaction.FinishTransaction(newPlatformRegInfos.Select(r => r.Name));
                        }
                        else
                        {
                            transaction.CancelTransaction();
                        }
                    }
                }

                // The retry runs whatever the transaction outcome, so the result may still be
                // null.
                result = base.ApplyPlatformAssignment(oldAssignmentInfo, platform);
            }

            return result;
        }

        protected override IEnumerable<IClibPlatformInfo> GetAvailablePlatformsFromClib(ConnectionType driverType, bool refresh, Predicate<IClibPlatformInfo> filter)
        {
            List<IClibPlatformInfo> platformInfos = new List<IClibPlatformInfo>();
            // The manager is used through its internal access interface to query clib for the
            // given driver type, and refresh is passed through.
            IEnumerable<IClibPlatformInfo> clibPlatformInfos = (PlatformObjectManager as IPlatformObjectAccessInternal).GetAvailablePlatformsFromClib(driverType, refresh);
            if (filter != null)
            {
                // The filter is optional. With a null filter, every platform clib reports is kept.
                clibPlatformInfos = clibPlatformInfos.Where(x => filter(x));
            }

            // Copying into a new list runs the query and the filter once, so callers receive a
            // fixed snapshot.
            platformInfos.AddRange(clibPlatformInfos);

            return platformInfos;
        }

        protected override IPlatformObject CreatePlatformObject(IPlatformRegisterInfo regInfo, System.Collections.IList usedNames, bool updateRecent)
        {
            // A board with serial "0", or an empty or null serial, is not written to the recent
            // list. For example, a register info with SerialNumber "0" is still created, but with
            // updateRecent forced to false.
            if (regInfo.SerialNumber == "0" || String.IsNullOrEmpty(regInfo.SerialNumber))
            {
                updateRecent = false;
            }

            return base.CreatePlatformObject(regInfo, usedNames, updateRecent);
        }

        protected override bool SeekAvailablePlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            List<IPlatformRegisterInfo> regInfosToRegister = new List<IPlatformRegisterInfo>();

            // seek PCI(e) platforms of current type
            if (connectionTypes.Any(x => x == InterfaceConnectionType.BUS))
            {
                // The list is filled in place with the register infos found on the bus.
                SeekAvailableBusPlatforms(ref regInfosToRegister);
            }

            // create PlatformObjects for RegisterInfos and fire event
            IEnumerable<IPlatformObject> platformObjects = null;
            if (regInfosToRegister.Any())
            {
                // Only register infos that are not already registered are turned into platform
                // objects. If nothing was found, platformObjects stays null and no event is fired.
                platformObjects = CreatePlatformObjects(regInfosToRegister.Where(x => !IsAlreadyRegistered(x)));
            }

            if (platformObjects != null)
            {
                FirePlatformRegistered(platformObjects);
            }

            // The method reports success even when no board was found.
            return true;
        }

        protected override bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            // This seeker keeps no recent boards to look for, so it just reports success.
            return true;
        }

        /// <summary>
        /// Registers the platforms.
        /// (no manual registration)
        /// </summary>
        /// <param name="platformRegInfos">The platform reg info.</param>
        public override IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            List<IPlatformObject> platformObjects = null;
            foreach (IPlatformRegisterInfo platformRegInfo in platformRegInfos)
            {
                // Only entries that are already platform objects are collected and announced;
                // plain register infos are ignored.
                if (platformRegInfo is IPlatformObject platformObject)
                {
                    (platformObjects ??= new List<IPlatformObject>()).Add(platformObject);
                }
            }

            if (platformObjects != null)
            {
                FirePlatformRegistered(platformObjects);
            }

            // The return value is always null, even after the event has fired.
            return null;
        }

        protected override IPlatformRegisterInfo CreateRegisterInfoForAssignment(IAssignmentInfo assignment)
        {
            // No register info is derived from an assignment, so finding a board depends on
            // seeking.
            return null;
        }

        protected override PlatformRegisterInfo CreateRegisterInfo(IClibPlatformInfo platformInfo, string netClient)
        {
            // A null or empty netClient gives a BUS connection; otherwise the connection is ENET
            // and netClient becomes the IP address. Port address and names stay empty or zero, and
            // the clib board index is stored in Configuration under BoardIndex.
            return new PlatformRegisterInfo()
            {
                BoardName = platformInfo.BoardName,
                PlatformType = ProvidedPlatformType.ToString(),
                PortAddress = 0,
                SerialNumber = platformInfo.SerialNumber.ToString(),
                AliasName = string.Empty,
                DisplayName = string.Empty,
                MACAddress = string.Empty,
                Name = string.Empty,
                ConnectionType = string.IsNullOrEmpty(netClient) ? InterfaceConnectionType.BUS : InterfaceConnectionType.ENET,
                IPAddress = netClient,
                Configuration = { [BoardIndex] = platformInfo.BoardIndex }
            };
        }

        /// <summary>
        /// Returning false marks these platforms as not registerable by hand.
        /// </summary>
        public override bool IsRegisterable => false;
    }
}
