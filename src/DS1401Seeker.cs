/*
 * Finds and registers network-connected units of one platform type through a device-driver
 * library, reached via ConnectionHelper. Driver board records become register infos through
 * CreateRegisterInfo, and base-class services then turn those infos into platform objects. Bus
 * seeking is an empty override, and recent bus entries only raise a warning. Assignment first
 * looks for an already registered, assignable platform that matches the new assignment. If there
 * is none, it runs a bus search inside a transaction before deferring to the base class.
 * Registration connects once per distinct IP address and names platforms from recent hardware or,
 * when that name is free, from the board name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformSeekers.Messages;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    public sealed class DS1401Seeker : PhsPlatformSeeker
    {
        #region Construction

        public DS1401Seeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
            : base(platformType, typeDescription, pom, name)
        {
        }

        #endregion

        #region PhsPlatformSeeker Members

        /// <summary>
        /// Casts the platform to IPlatformAssignment, so a platform without that interface throws
        /// here. The new assignment is turned into a register info and compared with every
        /// registered info using a comparer chosen by the assignment mode. The first registered
        /// platform object whose name matches one of those infos and that AssignmentHelper accepts
        /// as assignable becomes the target.
        /// </summary>
        protected override IPlatformObject ApplyPlatformAssignment(IAssignmentInfo oldAssignmentInfo, IPlatformObject platform)
        {
            IAssignmentInfo newAssignment = ((IPlatformAssignment)platform).AssignmentInfo;
            var comparer = CreateRegisterInfoComparer(newAssignment.Mode);
            IPlatformRegisterInfo regInfoFromAssignmentInfo = PlatformRegisterInfo.Create(newAssignment);
            IEnumerable<IPlatformRegisterInfo> matchingPlatformInfos = RegisterInfoServer.RegisteredPlatforms.Where(x => comparer.Equals(x, regInfoFromAssignmentInfo));
            IPlatformObject assignTo = null;
            // matchingPlatformInfos is a lazy query: Count() here and Any() below each
            // re-enumerate RegisteredPlatforms.
            if (matchingPlatformInfos != null && matchingPlatformInfos.Count() > 0)
            {
                assignTo = PlatformObjectManager.GetRegisteredPlatforms(po => matchingPlatformInfos.Any(x => string.Equals(x.Name, po.PoName) && AssignmentHelper.IsAssignablePlatform(po, FeatureManager))).FirstOrDefault();
            }

            if (assignTo == null)
            {
                // This block runs only when no assignable match exists. RequestTransaction gets an
                // empty name list, and if it or StartTransaction returns false, no search happens
                // and control falls through to the base call.
                using (TransactionHelper transaction = new TransactionHelper(FeatureManager, TransactionType.Exclude))
                {
                    if (transaction.RequestTransaction(new EmptyEnumerable<string>()))
                    {
                        if (transaction.StartTransaction())
                        {
                            // ToList takes a fixed snapshot before the search; List.Contains then
                            // compares with the register info type's own Equals.
                            var currentlyRegistered = RegisterInfoServer.RegisteredPlatforms.Where(x => string.Equals(x.PlatformType, PlatformType.DS1401.ToString())).ToList();
                            SeekAvailablePlatforms(new InterfaceConnectionType[] { InterfaceConnectionType.Bus });
                            // Compared against the snapshot taken before the bus search, so only
                            // units that search added count as newly detected. This query is
                            // lazy and re-reads the registered list each time it is enumerated.
                            var newlyDetected = RegisterInfoServer.RegisteredPlatforms.Where(x => string.Equals(x.PlatformType, PlatformType.DS1401.ToString())).Where(x => !currentlyRegistered.Contains(x));
                            if (newlyDetected.Count() > 0)
                            {
                                // The names of the newly found units are handed to
                                // FinishTransaction; when nothing new appeared, the transaction is
                                // cancelled instead, so each started transaction ends one way or
                                // the other.
                                transaction.FinishTransaction(newlyDetected.Select(x => x.Name), (object)null);
                            }
                            else
                            {
                                transaction.CancelTransaction();
                            }
                        }
                    }
                }
            }

            // Reached on every path, whether or not a match or a new unit was found, so the base
            // class always applies the assignment.
            return base.ApplyPlatformAssignment(oldAssignmentInfo, platform);
        }

        /// <summary>
        /// If ConnectionHelper is already connected, the driver is asked for every board of this
        /// platform's driver type. Otherwise the active recent net entries are tried in order as
        /// network-box connections, and the query is limited to the box index of the first one that
        /// connects. When none connects, availablePlatforms stays null and nothing is added to the
        /// list.
        /// </summary>
        protected override void SeekAvailableNetPlatforms(ref List<IPlatformRegisterInfo> detectedPlatforms)
        {
            IEnumerable<IPlatformRegisterInfo> netRecentPlatforms = GetFromRecentBySeekerType(info => info.ConnectionType == InterfaceConnectionType.Net);
            IEnumerable<IClibPlatformInfo> availablePlatforms = null;
            using (ConnectionHelper connectionHelper = new ConnectionHelper(PlatformObjectManager, MessageWrapper))
            {
                if (connectionHelper.IsConnected)
                {
                    availablePlatforms = GetAvailablePlatformsFromClib(ConnectionType.NetClient, info => info.BoardType == ClibPlatformTypeHelper.GetClibPlatformType(platformTypeMap, ProvidedPlatformType));
                }
                else
                {
                    foreach (var regPlatform in netRecentPlatforms)
                    {
                        if (regPlatform.Active)
                        {
                            uint netBoxIndex;
                            if (connectionHelper.TryConnect(regPlatform.IPAddress, out netBoxIndex, regPlatform.Name, ConnectionHelper.DS_NETWORK_BOX_TYPE_MABX))
                            {
                                // The break sits inside the success branch, so later recent
                                // entries are tried only after failed connection attempts.
                                availablePlatforms = GetAvailablePlatformsFromClib(ConnectionType.NetClient, info => info.BoardType == ClibPlatformTypeHelper.GetClibPlatformType(platformTypeMap, ProvidedPlatformType) && info.ExpansionInterfaceIndex == netBoxIndex); break;
                            }
                        }
                    }
                }

                if (availablePlatforms != null)
                {
                    foreach (var ap in availablePlatforms)
                    {
                        string netClient;
                        // Boards whose box index yields no net-client address are skipped.
                        if (connectionHelper.GetNetClient(ap.ExpansionInterfaceIndex, out netClient))
                        {
                            PlatformRegisterInfo registerInfo = CreateRegisterInfo(ap, netClient);
                            // A board that matches a recent entry is kept only if that entry is
                            // active, and it then takes the recent name. A board with no recent
                            // match is added with the empty Name set by CreateRegisterInfo.
                            var recentInfo = netRecentPlatforms.FirstOrDefault(x => RegisterInfoServer.Comparer.Equals(registerInfo, x));
                            if (recentInfo != null)
                            {
                                if (recentInfo.Active)
                                {
                                    registerInfo.Name = recentInfo.Name;
                                    detectedPlatforms.Add(registerInfo);
                                }
                            }
                            else
                            {
                                detectedPlatforms.Add(registerInfo);
                            }
                        }
                    }
                }
            }
        }

        protected override void SeekAvailableBusPlatforms(ref List<IPlatformRegisterInfo> detectedPlatforms)
        {
            //Not supported for this platform
        }

        /// <summary>
        /// Always returns true. When Net is not among the requested connection types it does
        /// nothing else; bus entries are never registered here.
        /// </summary>
        protected override bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            if (!connectionTypes.Any(x => x == InterfaceConnectionType.Net))
            {
                return true;
            }

            IEnumerable<IPlatformRegisterInfo> recentNet = GetFromRecentBySeekerType(info => info.Active && info.ConnectionType == InterfaceConnectionType.Net);
            if (GetFromRecentBySeekerType(info => info.Active && info.ConnectionType == InterfaceConnectionType.Bus).Any())
            {
                MessageWrapper.SubmitAndForget(new WarningMABXINotSupported());
            }

            List<IPlatformRegisterInfo> toRegister = new List<IPlatformRegisterInfo>(recentNet);
            List<IPlatformRegisterInfo> recentInfosToRegister = new List<IPlatformRegisterInfo>();
            foreach (var recentInfo in toRegister)
            {
                // Matches by serial number with static object.Equals, so a null serial on both
                // sides also counts as a match.
                var registeredInfo = RegisterInfoServer.RegisteredPlatforms.FirstOrDefault(x => Equals(x.SerialNumber, recentInfo.SerialNumber));
                if (registeredInfo == null)//register platform
                {
                    recentInfosToRegister.Add(recentInfo);
                }
                else //reassign platform
                {
                    PlatformObjectManager.GetRegisteredPlatforms(platform => !string.IsNullOrEmpty(platform.PoName) && platform.PoName.Equals(registeredInfo.Name, StringComparison.CurrentCultureIgnoreCase));
                }
            }

            // Only recent entries with no registered serial are passed on. The driver may report
            // further boards at the same address, so the result can hold more entries than were
            // asked for.
            var registeredList = RegisterPlatformsInternal(recentInfosToRegister);

            List<IPlatformRegisterInfo> reRegisteredInfos = new List<IPlatformRegisterInfo>();
            foreach (var registered in registeredList)
            {
                // Driver infos whose serial came from the recent list take the recent name. Any
                // other board is kept only if IsAlreadyRegistered rejects it, for example a
                // second, unregistered board found on the same box.
                var reAssignmentInfo = recentInfosToRegister.FirstOrDefault(x => Equals(x.SerialNumber, registered.SerialNumber));
                if (reAssignmentInfo != null)
                {
                    //reassigned registered platform
                    registered.Name = reAssignmentInfo.Name;
                    reRegisteredInfos.Add(registered);
                }
                else//add only new platforms to registered list
                {
                    if (!IsAlreadyRegistered(registered))
                    {
                        reRegisteredInfos.Add(registered);
                    }
                }
            }

            IEnumerable<IPlatformObject> platform;
            // Platform objects are created, and the registered event is raised, only when at least
            // one info survived.
            if (reRegisteredInfos.Any())
            {
                platform = CreatePlatformObjects(reRegisteredInfos);
            }
            else
            {
                platform = null;
            }

            if (platform != null)
            {
                FirePlatformRegistered(platform);
            }

            return true;
        }

        /// <summary>
        /// Each input goes through RegisterPlatformsInternal on its own, so two inputs with the
        /// same IP address connect twice. Recent hardware for this type is read once, before the
        /// loop. If no platform object is created, registeredPlatforms stays null; that null is
        /// passed to FirePlatformRegistered and also returned.
        /// </summary>
        public override IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            List<IPlatformObject> registeredPlatforms = null;
            List<IPlatformRegisterInfo> registered = new List<IPlatformRegisterInfo>();
            foreach (var platformRegInfo in platformRegInfos)
            {
                var newlyRegisteredInfos = RegisterPlatformsInternal(new IPlatformRegisterInfo[] { platformRegInfo });
                registered.AddRange(newlyRegisteredInfos);
            }

            var recent = RegisterInfoServer.RecentHardware.GetItems(new PlatformType[] { ProvidedPlatformType }, false);
            foreach (var registeredPlatform in registered)
            {
                // A serial that is already registered produces a message and is left out of the
                // result.
                if (IsAlreadyRegistered(registeredPlatform))
                {
                    MessageWrapper.Submit(new PlatformAlreadyRegisteredSerialNumber(ProvidedPlatformType.ToString(), registeredPlatform.SerialNumber));
                    continue;
                }

                // Naming order: the recent entry with the same serial supplies the name. Otherwise
                // the board name is used, but only if neither the name server nor the recent names
                // already hold it; failing that, the name stays empty.
                var recentInfo = recent.FirstOrDefault(x => Equals(x.SerialNumber, registeredPlatform.SerialNumber));
                if (recentInfo != null)
                {
                    registeredPlatform.Name = recentInfo.Name;
                }
                else
                {
                    if (!PlatformObjectManager.PlatformNameServer.IsPlatformNameInUse(registeredPlatform.BoardName) && !GetRecentNames(null).Contains(registeredPlatform.BoardName))
                    {
                        registeredPlatform.Name = registeredPlatform.BoardName;
                    }
                }

                var newlyRegisteredPlatforms = CreatePlatformObjects(new IPlatformRegisterInfo[] { registeredPlatform });
                if (registeredPlatforms == null)
                {
                    registeredPlatforms = new List<IPlatformObject>();
                }

                registeredPlatforms.AddRange(newlyRegisteredPlatforms);
            }

            FirePlatformRegistered(registeredPlatforms);
            return registeredPlatforms;
        }

        #endregion

        #region internal methods

        /// <summary>
        /// A null input yields an empty list. Only Net entries are used, and their addresses are
        /// gathered into a set so each box is connected once. For example, three infos that share
        /// two IP addresses lead to two connections.
        /// </summary>
        protected override IEnumerable<IPlatformRegisterInfo> RegisterPlatformsInternal(IEnumerable<IPlatformRegisterInfo> platformRegInfo)
        {
            List<IPlatformRegisterInfo> registered = new List<IPlatformRegisterInfo>();
            if (platformRegInfo == null)
            {
                return registered;
            }

            HashSet<string> netAddresses = new HashSet<string>();
            // Lazy query that is evaluated again by the name lookup inside the connection loop.
            var netInfos = platformRegInfo.Where(x => x.ConnectionType == InterfaceConnectionType.Net);
            foreach (var info in netInfos)
            {
                netAddresses.Add(info.IPAddress);
            }

            var platformType = ClibPlatformTypeHelper.GetClibPlatformType(platformTypeMap, ProvidedPlatformType);
            foreach (var netClient in netAddresses)
            {
                // Each address gets its own ConnectionHelper, which is disposed before the next
                // address. A ClibAccessException is reported as a ClibError, and the loop then
                // moves on to the remaining addresses.
                using (ConnectionHelper connectionHelper = new ConnectionHelper(PlatformObjectManager, MessageWrapper))
                {
                    try
                    {
                        uint netBoxIndex;
                        // The connection is labelled with the name of the first input info at this
                        // address, or null if that info has no name.
                        if (connectionHelper.TryConnect(netClient, out netBoxIndex, netInfos.FirstOrDefault(x => x.IPAddress.Equals(netClient))?.Name, ConnectionHelper.DS_NETWORK_BOX_TYPE_MABX))
                        {
                            var platformInfos = GetAvailablePlatformsFromClib(ConnectionType.NetClient, true, info => info.BoardType == platformType && info.ExpansionInterfaceIndex == netBoxIndex);
                            foreach (var info in platformInfos)
                            {
                                string netClientIpAddress;
                                // The lookup uses netBoxIndex, which is the same for every board
                                // in this loop, so all boards found at one box get the same
                                // address.
                                if (connectionHelper.GetNetClient(netBoxIndex, out netClientIpAddress))
                                {
                                    PlatformRegisterInfo registerInfo = CreateRegisterInfo(info, netClientIpAddress);
                                    registered.Add(registerInfo);
                                }
                            }
                        }
                    }
                    catch (ClibAccessException ex)
                    {
                        MessageWrapper.Submit(new ClibError(ex.DspErrorCode));
                    }
                }
            }

            return registered;
        }

        /// <summary>
        /// The connection type is derived from netClient: a null or empty value gives Bus, and
        /// anything else gives Net. The serial number is stored as a string, and the driver's board
        /// index goes into Configuration under BoardIndex. Name is left empty for callers to fill
        /// in.
        /// </summary>
        protected override PlatformRegisterInfo CreateRegisterInfo(IClibPlatformInfo platformInfo, string netClient)
        {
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
                ConnectionType = string.IsNullOrEmpty(netClient) ? InterfaceConnectionType.Bus : InterfaceConnectionType.Net,
                IPAddress = netClient,
                Configuration = { [BoardIndex] = platformInfo.BoardIndex },
            };
        }

        /// <summary>
        /// Returns null unless the assignment is Net with a net client set. Among those, only
        /// UseImmediatelyAvailable, or UseEqualPlatform without a board name, produces an info that
        /// carries only the type, connection type and address. For example, UseEqualPlatform with
        /// board name "X" returns null.
        /// </summary>
        protected override IPlatformRegisterInfo CreateRegisterInfoForAssignment(IAssignmentInfo assignment)
        {
            IPlatformRegisterInfo registerInfo = null;
            if (assignment.ConnectionType == InterfaceConnectionType.Net && !string.IsNullOrEmpty(assignment.NetClient))
            {
                if (assignment.Mode == AssignmentMode.UseImmediatelyAvailable || (assignment.Mode == AssignmentMode.UseEqualPlatform && string.IsNullOrEmpty(assignment.BoardName)))
                {
                    registerInfo = new PlatformRegisterInfo
                    {
                        PlatformType = ProvidedPlatformType.ToString(),
                        ConnectionType = assignment.ConnectionType,
                        IPAddress = assignment.NetClient,
                    };
                }
            }
            return registerInfo;
        }

        /// <summary>
        /// For UseEqualPlatform over Net, an IP address is required: without one, an error message
        /// is submitted and false is returned. Every other mode and connection type combination is
        /// left to the base class.
        /// </summary>
        protected override bool ValidateAssignment(AssignmentMode mode, IPlatformRegisterInfo regInfoToAssing)
        {
            if (mode == AssignmentMode.UseEqualPlatform && regInfoToAssing.ConnectionType == InterfaceConnectionType.Net)
            {
                if (!string.IsNullOrEmpty(regInfoToAssing.IPAddress))
                {
                    return true;
                }
                else
                {
                    MessageWrapper.Submit(new ErrorIpAddressNotSetForAssignmetModeUseEqualPlatform(regInfoToAssing.PlatformType, mode.ToString()));
                    return false;
                }
            }
            else
            {
                return base.ValidateAssignment(mode, regInfoToAssing);
            }
        }

        /// <summary>
        /// An Invalid connection type, or an address with no known box index, leaves the result
        /// false and clibInfo null. Otherwise the driver is queried for boards whose serial,
        /// compared as a string, and box index both match. The result is true when any match
        /// exists, and clibInfo is set to the first match.
        /// </summary>
        protected override bool IsRegisteredAtDeviceDriver(IPlatformRegisterInfo platformInfo, out IClibPlatformInfo clibInfo)
        {
            bool isRegistered = false;
            clibInfo = null;
            IEnumerable<IClibPlatformInfo> clibPlatforms = null;
            var connectionType = GetClibConnectionType(platformInfo);
            try
            {
                if (connectionType != ConnectionType.Invalid)
                {
                    using (ConnectionHelper connectionHelper = new ConnectionHelper(PlatformObjectManager, MessageWrapper))
                    {
                        uint netBoxIndex;
                        if (connectionHelper.GetNetBoxIndex(platformInfo.IPAddress, out netBoxIndex))
                        {
                            clibPlatforms = GetAvailablePlatformsFromClib(connectionType, info => string.Equals(info.SerialNumber.ToString(), platformInfo.SerialNumber) && info.ExpansionInterfaceIndex == netBoxIndex);
                        }
                    }
                }

                if (clibPlatforms != null)
                {
                    isRegistered = clibPlatforms.Count() > 0;
                    clibInfo = clibPlatforms.FirstOrDefault();
                }
            }
            catch (ClibAccessException ex)
            {
                MessageWrapper.Submit(new ClibError(ex.DspErrorCode));
            }

            return isRegistered;
        }

        #endregion
    }
}
