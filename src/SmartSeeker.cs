/*
 * Finds and registers clustered platforms by scanning the network through the Platform handle API.
 * Each cluster is a register info whose children are processing units, and the results are
 * reconciled with the recent-hardware store and the registered-platforms list of
 * RegisterInfoServer. Startup activation and SeekRecentPlatforms rebuild clusters from the System_
 * entries in recent cluster configurations and scan them. Clusters that answer are registered at
 * once; the others are subscribed to a connect event and registered later by
 * RegisterLazyRecentPlatform. RegisterPlatforms copies the caller's infos, fills in missing IP
 * addresses and checks names and conflicts before DetectPlatforms, CreatePlatformObject and
 * AddToRegisterInfoServer create and store them. The dictionary of pending event registrations is
 * shared state that RefreshInterfaceConnection and Dispose must unsubscribe and clear.
 */
namespace torneTec.PlatformManagement.PlatformSeekers
{
    using torneTec.Common.Automation.STAInvoker;
    using torneTec.Common.CorePlatformManagement.Operations;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
    using torneTec.Common.Foundation.Core;
    using torneTec.Common.Foundation.FundamentalTypes;
    using torneTec.Common.MessageHandler;
    using torneTec.Common.MessageHandler.MessageWrapper;
    using torneTec.InterfaceDefinitions.PlatformManagement;
    using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
    using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
    using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
    using torneTec.PlatformManagement.Automation;
    using torneTec.PlatformManagement.Foundation;
    using torneTec.PlatformManagement.Foundation.Utils;
    using torneTec.PlatformManagement.PlatformObjects;
    using torneTec.PlatformManagement.PlatformObjects.Utils;
    using torneTec.PlatformManagement.PlatformSeekers.Messages;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// This class is an abstract class. It is the base class for all platform seekers which support an automatic platform detection via the torneTec network.
    /// </summary>
    public abstract class SmartSeeker : BasePlatformSeeker
    {
        #region Fields

        /// <summary>
        /// Prefix of cluster configuration keys numbered from zero, such as System_0 and System_1.
        /// Each value is a semicolon-joined member description written by AddToRegisterInfoServer
        /// and read back by GetClusterInfosSystemEntriesFromConfigrationAsRegInfo and
        /// RestoreDSNumberEntry, so the prefix must stay the same for both writers and readers.
        /// </summary>
        private const string SystemPrefix = "System_";
        /// <summary>
        /// Filled by Create only after base creation succeeds; it stays null if creation fails.
        /// </summary>
        private IPlatformManagementSettingsInternal pmSettings;
        private IProductSettingsProviderInternal settingsProvider;
        /// <summary>
        /// Maps a cluster name to the device handle that is subscribed to the platform-connected
        /// event. Both adds are guarded by a key check, so a name appears at most once.
        /// RegisterLazyRecentPlatform removes an entry after handling it, and
        /// RefreshInterfaceConnection and Dispose unsubscribe and clear every entry.
        /// </summary>
        private Dictionary<string, IDisposable> platfomsToRegisterViaEvent = new Dictionary<string, IDisposable>();
        /// <summary>
        /// Backing value of DsNumber. It starts empty and is changed only by
        /// SetRegisterInfoUniqueNames while names are assigned.
        /// </summary>
        private string dsNumber = string.Empty;
        /// <summary>
        /// Keys passed to IFunction.Apply to read one field from a platform-information record
        /// returned by Platform.GetPlatformInformation; Apply gives null for a field the record
        /// lacks, and the readers below turn that into an empty string or null.
        /// </summary>
        private struct PlatformInformationKeys
        {
            internal const string Name = "Name";
            internal const string SerialNumber = "SerialNumber";
            internal const string IPAddress = "IPAddress";
            internal const string HostName = "HostName";
            internal const string MACAddress = "MacAddress";
            internal const string BoardName = "BoardName";
            internal const string SystemName = "SystemName";
            internal const string DSNumber = "DSNumber";
        }

        #endregion //Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SmartSeeker"/> class.
        /// </summary>
        public SmartSeeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
            : base(platformType, typeDescription, pom, name)
        {
        }
        #endregion Constructor

        #region Abstract property

        /// <summary>
        /// Returns the type of the cluster platform.
        /// </summary>
        /// <value>
        /// The Smart platform's type.
        /// </value>
        protected abstract string ClusterPlatformType
        {
            // Platform type string given to every cluster info built here; the filters on recent
            // hardware and registered platforms compare against it to tell this seeker's clusters
            // apart from its processing units.
            get;
        }

        /// <summary>
        /// Returns the default name of the processing unit.
        /// </summary>
        /// <value>
        /// The default name of the processing unit of this seeker.
        /// </value>
        protected abstract string DefaultProcessingUnitName
        {
            // Base name passed to SetRegisterInfoUniqueName for each member processing unit while
            // a platform object is created.
            get;
        }

        /// <summary>
        /// Returns the <see cref="ProductFamily"/> that the <see cref="SmartSeeker"/> provides.
        /// </summary>
        /// <value>
        /// The <see cref="ProductFamily"/> that this seeker provides.
        /// </value>
        protected abstract Platform.ProductFamily ProductFamily 
        { 
            // Product family passed to every Platform.CreatePlatformHandle and ScanForPlatforms
            // call, which limits the scans to this seeker's hardware.
            get;
        }

        /// <summary>
        /// Returns the dsNumber of the platform.
        /// </summary>
        /// <value>
        /// The platform dsNumber.
        /// </value>
        protected abstract string PlatformTypeToDSNumber
        {
            // DSNumber assigned to a stored system entry that has only five fields when
            // GetClusterInfosSystemEntriesFromConfigrationAsRegInfo parses it.
            get;
        }

        /// <summary>
        /// Gets or sets the ds number.
        /// </summary>
        /// <value>
        /// The ds number.
        /// </value>
        protected string DsNumber
        {
            // Holds the DSNumber of the member currently being named in
            // SetRegisterInfoUniqueNames; after a cluster of several members it holds the last
            // child's value.
            get => dsNumber;
            private set => dsNumber = value;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Returns information about the platform register service
        /// </summary>
        /// <value>
        /// Information about the platform register service.
        /// </value>
        public override IPlatformRegisterInfo RegisterInfo
        {
            get 
            {
                // A new instance is built on every read, so changes made to the returned object
                // are not kept; it names the processing-unit type together with the marker
                // connection type.
                return new PlatformRegisterInfo()
                {
                    PlatformType = ProvidedPlatformType.ToString(),
                    ConnectionType = InterfaceConnectionType.ConnectionTypeMarker
                };
            }
        }
        #endregion //Public Properties

        #region Protected functions
        
        /// <summary>
        /// Gets the platform creation information.
        /// </summary>
        /// <param name="regInfo">The reg information.</param>
        /// <returns>
        /// Returns the platform creation information to initialize a platform.
        /// </returns>
        protected override IPlatformCreationInfo GetPlatformCreationInfo(IPlatformRegisterInfo regInfo)
        {
            // Returns null unless a DeviceHandle entry sits in the configuration.
            // SeekRecentPlatforms, DetectPlatforms, ActivatePlatformInternal and
            // RegisterLazyRecentPlatform put it there only after a successful scan.
            PlatformCreationInfo platformCreationInfo = null;
            object deviceHandle = null;
            if (regInfo.Configuration.TryGetValue("DeviceHandle", out deviceHandle))
            {
                platformCreationInfo = new PlatformCreationInfo();

                platformCreationInfo.AddCreationInfo("DeviceHandle", deviceHandle);
                platformCreationInfo.AddCreationInfo("RegisterInfo", regInfo);
               
                // Synchronizer entries are added only when the object manager supports internal
                // access; otherwise the creation info carries just the handle and the register
                // info.
                if (this.PlatformObjectManager is IPlatformObjectAccessInternal)
                {
                    platformCreationInfo.AddCreationInfo(
                        "CorePlatformManagementAccess",
                        SmartSynchronizer.Instance.Access);

                    platformCreationInfo.AddCreationInfo(
                        "AccessPlatformSyncronizer",
                        SmartSynchronizer.Instance.Synchronizer);

                    // Hands the handle to the synchronizer under the platform name. A null result
                    // discards the whole creation info, so CreatePlatformObject then creates no
                    // platform for this register info.
                    object objectBase = SmartSynchronizer.Instance.AddPlatformToSynchronizer(regInfo.Name, deviceHandle as IDisposable, false, true);
                    if (objectBase != null)
                    {
                        platformCreationInfo.AddCreationInfo("ObjectBase", objectBase);
                    }
                    else
                    {
                        platformCreationInfo = null;
                    }
                }
                // The handle is taken out of the configuration whether or not creation goes on, so
                // it does not stay in the register info that is stored afterwards.
                regInfo.Configuration.Remove("DeviceHandle");
                if (platformCreationInfo != null)
                {
                    // Supported variants are attached last, only to a creation info that survived
                    // the synchronizer step.
                    platformCreationInfo.AddCreationInfo("PlatformVariants", this.SupportedPlatformVariants);
                }
            }
            return platformCreationInfo;
        }
        /// <summary>
        /// This function provides the search for available platforms. If there are any
        /// new ones, a messagebox appears where you need to decide whether you want
        /// to register them or not.
        /// </summary>
        /// <param name="connectionTypes">The available connection types.</param>
        /// <returns> <c>true</c>, searching all available platforms was successful; <c>false</c>, otherwise.</returns>
        protected override bool SeekAvailablePlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            // Reports success without scanning. Discovery in this seeker goes through recent
            // hardware, RegisterPlatforms and ScanPlatforms instead.
            return true;
        }
        /// <summary>
        /// This function provides the search of recent platforms. A platform found as
        /// 'recent' will automatically be registered without any user interaction.
        /// </summary>
        /// <param name="connectionTypes">The available connection types.</param>
        /// <returns> <c>true</c>, searching all recent platforms was successful; <c>false</c>, otherwise.</returns>
        protected override bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            List<IPlatformRegisterInfo> regInfos = new List<IPlatformRegisterInfo>();

            // Must run first: it restores DSNumbers and adds member units listed in cluster
            // System_ entries but absent from recent hardware, so the cluster list read next is
            // complete.
            RestoreMissingMemberProcessingUnitsInRecentHardware();

            // Only active clusters that pass the variant, completeness and duplicate checks come
            // back, plus a one-unit wrapper for each loose active unit.
            IEnumerable<IPlatformRegisterInfo> recentClusterInfos = GetWellConfiguredRecentClusterInfosWithMembers();

            // A copy is filtered while the original sequence is enumerated, which avoids changing
            // a collection during its own enumeration.
            List<IPlatformRegisterInfo> toCheck = new List<IPlatformRegisterInfo>(recentClusterInfos);
            foreach (IPlatformRegisterInfo clusterInfo in recentClusterInfos)
            {
                // A cluster is dropped only when it is active and a registered platform already
                // has its name. The Active test sits inside the predicate, so an inactive cluster
                // is never dropped here.
                if (RegisterInfoServer.RegisteredPlatforms.FirstOrDefault(x => x.Name == clusterInfo.Name && clusterInfo.Active) != null)
                {
                    toCheck.Remove(clusterInfo);
                }
            }
            foreach (IPlatformRegisterInfo bestRegInfo in toCheck)
            {
                // One handle per cluster, searching for each member by its best identifier as
                // chosen by GetSearchPatternsForRegisterInfos.
                IDisposable deviceHandle = Platform.CreatePlatformHandle(GetSearchPatternsForRegisterInfos(bestRegInfo.Children), ProductFamily);
                if (Platform.ScanForPlatform(deviceHandle, false).Succeeded)
                {
                    // Storing the handle lets GetPlatformCreationInfo pick it up during
                    // CreatePlatformObjects.
                    bestRegInfo.Configuration.Add("DeviceHandle", deviceHandle);
                    // The flag is set only when absent, so the false value given to a one-unit
                    // wrapper in GetWellConfiguredRecentClusterInfosWithMembers is kept.
                    if (!bestRegInfo.Configuration.Keys.Contains(FromRecentHW))
                    {
                        bestRegInfo.Configuration[FromRecentHW] = true;
                    }

                    regInfos.Add(bestRegInfo);
                }
                else if (!platfomsToRegisterViaEvent.Keys.Contains(bestRegInfo.Name))
                {
                    // A cluster that does not answer now keeps its handle subscribed, so
                    // RegisterLazyRecentPlatform can register it when it connects. The name key
                    // prevents a second subscription on later seeks.
                    Platform.RegisterOnPlatformConnected(deviceHandle, RegisterLazyRecentPlatform);
                    platfomsToRegisterViaEvent.Add(bestRegInfo.Name, deviceHandle);
                    // The handle is not released on this path; the map entry owns it until the
                    // event or a refresh removes it.
                    MessageWrapper.SubmitAndForget(new InfoSmartPlatformWillBeAutoRegisteredViaEvent(bestRegInfo.Name));
                }
            }
            IEnumerable<IPlatformObject> platforms = null;
            if (regInfos.Any())
            {
                List<IPlatformRegisterInfo> regInfoList = new List<IPlatformRegisterInfo>();
                // Infos whose members already match a registered unit are dropped just before
                // creation, which also covers one-unit wrappers that have no cluster name.
                regInfoList.AddRange(regInfos.Where(x => IsAlreadyRegistered(x) == false));
                platforms = this.CreatePlatformObjects(regInfoList);
            }

            if (platforms != null)
            {
                // The registered event fires only when at least one cluster was found and passed
                // to creation.
                this.FirePlatformRegistered(platforms);
            }

            // Returns true whenever no exception escapes; clusters that were not found lead only
            // to event subscriptions or messages.
            return true;
        }

        /// <summary>
        /// Registers several platforms.
        /// </summary>
        /// <param name="platformRegInfos">The platform register infos.</param>
        /// <returns>The register infos of the platforms which can be registered.</returns>
        protected override IEnumerable<IPlatformRegisterInfo> RegisterPlatformsInternal(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            List<IPlatformRegisterInfo> regInfos = new List<IPlatformRegisterInfo>();

            // Scans each requested cluster. Only clusters that answer come back, each carrying its
            // DeviceHandle and member data refreshed from the scan.
            IEnumerable<IPlatformRegisterInfo> detectedPlatforms = this.DetectPlatforms(platformRegInfos);
            // Recent clusters of this seeker's cluster type. The Where clause is lazy, so every
            // lookup below reads it again.
            IEnumerable<IPlatformRegisterInfo> recentRegInfos = RegisterInfoServer.RecentHardware.GetItems(null).Where(
                info => info.PlatformType == this.ClusterPlatformType);

            foreach (IPlatformRegisterInfo detectedInfo in detectedPlatforms)
            {
                IPlatformRegisterInfo registerInfo = detectedInfo;
                // Matching uses the server comparer, so its rules decide which recent cluster
                // counts as the same hardware.
                IPlatformRegisterInfo matchingInfo = recentRegInfos.FirstOrDefault(x => RegisterInfoServer.Comparer.Equals(x, registerInfo));
                if (matchingInfo != null)
                {
                    // When the matching recent cluster is already registered, the detected info is
                    // dropped entirely and is not returned.
                    if (!RegisterInfoServer.RegisteredPlatforms.Any(x => RegisterInfoServer.Comparer.Equals(x, matchingInfo)))
                    {
                        // The recent entry replaces the detected one only when the request has no
                        // name or the same name ignoring case. For example, a detected "Rig"
                        // against a recent "rig" adopts the recent entry with the fresh
                        // configuration, while "RigB" keeps the detected info under its own name.
                        if (string.IsNullOrEmpty(registerInfo.Name) || registerInfo.Name.ToLower() == matchingInfo.Name.ToLower())
                        {
                            // The recent entry takes over the fresh configuration, including the
                            // DeviceHandle, and is marked active and as coming from recent
                            // hardware.
                            matchingInfo.Configuration = registerInfo.Configuration;
                            matchingInfo.Configuration[FromRecentHW] = true;
                            matchingInfo.Active = true;
                            registerInfo = matchingInfo;
                        }
                        regInfos.Add(registerInfo);
                        // Members that match a recent unit at the same IP address under the
                        // comparer take over its stored name, so names already known are reused.
                        IEnumerable<IPlatformRegisterInfo> recentPUs = RegisterInfoServer.RecentHardware.GetItems(new List<PlatformType> { this.ProvidedPlatformType });
                        foreach (IPlatformRegisterInfo pu in registerInfo.Children)
                        {
                            IPlatformRegisterInfo matchedPU = recentPUs.FirstOrDefault(x => x.IPAddress == pu.IPAddress);
                            if (RegisterInfoServer.Comparer.Equals(pu, matchedPU))
                            {
                                pu.Name = matchedPU.Name;
                                pu.Configuration[FromRecentHW] = true;
                            }
                        }
                    }
                }
                else
                {
                    // A cluster with no recent counterpart is returned as detected, and its
                    // members get the same renaming against recent units.
                    regInfos.Add(registerInfo);
                    IEnumerable<IPlatformRegisterInfo> recentPUs = RegisterInfoServer.RecentHardware.GetItems(new List<PlatformType> { this.ProvidedPlatformType });
                    foreach (IPlatformRegisterInfo pu in registerInfo.Children)
                    {
                        IPlatformRegisterInfo matchedPU = recentPUs.FirstOrDefault(x => x.IPAddress == pu.IPAddress);
                        if (RegisterInfoServer.Comparer.Equals(pu, matchedPU))
                        {
                            pu.Name = matchedPU.Name;
                            pu.Configuration[FromRecentHW] = true;
                        }
                    }
                }
            }
            return regInfos;
        }

        private IPlatformRegisterInfo CreateRegisterInfo(IPlatformRegisterInfo regInfo)
        {
            // Builds an active copy with the marker connection type. Children are added as the
            // same objects, and configuration values are copied key by key into the new info's own
            // dictionary.
            IPlatformRegisterInfo created = new PlatformRegisterInfo();
            created.Active = true;
            created.AliasName = regInfo.AliasName;
            created.BoardName = regInfo.BoardName;
            created.ConnectionType = InterfaceConnectionType.ConnectionTypeMarker;
            created.DisplayName = regInfo.DisplayName;
            created.IPAddress = regInfo.IPAddress;
            created.MACAddress = regInfo.MACAddress;
            created.SerialNumber = regInfo.SerialNumber;
            created.Name = regInfo.Name;
            created.DSNumber = regInfo.DSNumber;

            if (regInfo.Children != null)
            {
                regInfo.Children.ToList().ForEach(ri => created.AddChild(ri));
            }

            if (regInfo.Configuration != null)
            {
                regInfo.Configuration.Keys.ToList().ForEach(key => created.Configuration[key] = regInfo.Configuration[key]);
            }

            return created;
        }

        /// <summary>
        /// Detects the platforms.
        /// </summary>
        /// <param name="platformRegInfos">The platform reg infos.</param>
        /// <returns>The detected platform register infos.</returns>
        private IEnumerable<IPlatformRegisterInfo> DetectPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            List<IPlatformRegisterInfo> regInfos = new List<IPlatformRegisterInfo>();

            foreach (IPlatformRegisterInfo platformRegInfo in platformRegInfos)
            {
                // One handle per requested cluster, built from its members' search patterns.
                IDisposable deviceHandle = Platform.CreatePlatformHandle(this.GetSearchPatternsForRegisterInfos(platformRegInfo.Children), ProductFamily);

                if (Platform.ScanForPlatform(deviceHandle).Succeeded && deviceHandle != null)
                {
                    IEnumerable<IFunction<string, object>> platformInformations = null;
                    // A cluster counts as detected only if its information list can also be read.
                    // Each record in the list describes one reported unit and is matched to a
                    // child below.
                    if (Platform.GetPlatformInformation(deviceHandle, out platformInformations).Succeeded
                        && platformInformations != null)
                    {
                        // The cluster is recorded before its members are updated; being in
                        // regInfos is also what keeps its handle from being disposed below.
                        regInfos.Add(platformRegInfo);
                        platformRegInfo.Configuration.Add("DeviceHandle", deviceHandle);

                        foreach (IFunction<string, object> detectedPUInfo in platformInformations)
                        {
                            // A missing field becomes an empty string, so the case-insensitive
                            // comparisons below never see null.
                            string ipAddress = detectedPUInfo.Apply(PlatformInformationKeys.IPAddress) == null ? string.Empty : detectedPUInfo.Apply(PlatformInformationKeys.IPAddress).ToString();
                            string macAddress = detectedPUInfo.Apply(PlatformInformationKeys.MACAddress) == null ? string.Empty : detectedPUInfo.Apply(PlatformInformationKeys.MACAddress).ToString();
                            string boardName = detectedPUInfo.Apply(PlatformInformationKeys.BoardName) == null ? string.Empty : detectedPUInfo.Apply(PlatformInformationKeys.BoardName).ToString();
                            string aliasName = detectedPUInfo.Apply(PlatformInformationKeys.HostName) == null ? string.Empty : detectedPUInfo.Apply(PlatformInformationKeys.HostName).ToString();
                            string serialNumber = detectedPUInfo.Apply(PlatformInformationKeys.SerialNumber) == null ? string.Empty : detectedPUInfo.Apply(PlatformInformationKeys.SerialNumber).ToString();
                            string dsNumber = detectedPUInfo.Apply(PlatformInformationKeys.DSNumber) == null ? string.Empty : detectedPUInfo.Apply(PlatformInformationKeys.DSNumber).ToString();

                            IPlatformRegisterInfo puRegInfo = null;
                            // The child is found by IP, then by alias against the reported host
                            // name, then by board name, then by MAC. Each test ignores case and
                            // skips children whose field is empty; the first hit wins.
                            puRegInfo = platformRegInfo.Children.FirstOrDefault(x => !string.IsNullOrEmpty(x.IPAddress) && ipAddress.ToUpperInvariant() == x.IPAddress.ToUpperInvariant());
                            if (puRegInfo == null)
                            {
                                puRegInfo = platformRegInfo.Children.FirstOrDefault(x => !string.IsNullOrEmpty(x.AliasName) && aliasName.ToUpperInvariant() == x.AliasName.ToUpperInvariant());
                                if (puRegInfo == null)
                                {
                                    puRegInfo = platformRegInfo.Children.FirstOrDefault(x => !string.IsNullOrEmpty(x.BoardName) && boardName.ToUpperInvariant() == x.BoardName.ToUpperInvariant());
                                    if (puRegInfo == null)
                                    {
                                        puRegInfo = platformRegInfo.Children.FirstOrDefault(x => !string.IsNullOrEmpty(x.MACAddress) && macAddress.ToUpperInvariant() == x.MACAddress.ToUpperInvariant());
                                    }
                                }
                            }

                            // Reported values overwrite the child's, so a child found by board
                            // name gains its IP and serial number. The alias is cleared, and a
                            // reported unit that matches no child is ignored.
                            if (puRegInfo != null)
                            {
                                puRegInfo.DSNumber = dsNumber;
                                puRegInfo.BoardName = boardName;
                                puRegInfo.SerialNumber = serialNumber;
                                puRegInfo.MACAddress = macAddress;
                                puRegInfo.IPAddress = ipAddress;
                                puRegInfo.AliasName = string.Empty;
                                puRegInfo.DSNumber = dsNumber;
                            }
                        }
                    }
                }

                // A handle that was not stored with a detected platform is released here.
                if (!regInfos.Contains(platformRegInfo))
                {
                    deviceHandle?.Dispose();
                }
            }
            // Order follows the input order of the clusters that were detected.
            return regInfos;
        }

        /// <summary>
        /// Resets the device driver.
        /// </summary>
        /// <param name="connectionType">Type of the connection.</param>
        public override void ResetDeviceDriver(InterfaceConnectionType connectionType)
        {
            // empty default implementation
        }

        #endregion //Protected Functions

        #region Public functions

        /// <summary>
        /// When overridden in a derived class returns the driver type of the driver of the seeker.
        /// </summary>
        /// <remarks>
        /// Returns an int because it should return a entry of an enum. Since it is possible to implement custom seeker
        /// with custom enum we can not use the enum given in the MessageAdaptor namespace or another concrete enum.
        /// </remarks>
        /// <value>
        /// The type of the driver.
        /// </value>
        public override int DriverType
        {
            get
            {
                return (int)Driver.HIM;
            }
        }

        /// <summary>
        /// Registers several platforms.
        /// </summary>
        /// <param name="platformRegInfos">The platform reg infos.</param>
        /// <returns>
        /// returns an enum of the platform object if register process was successful, otherwise null.
        /// </returns>
        public override IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            // Stays null, and no event fires, when nothing gets registered.
            IEnumerable<IPlatformObject> platforms = null;
            if (platformRegInfos.Any())
            {
                // Works on fresh copies so the caller's infos are left unchanged. Each copy keeps
                // only the name, forces the cluster type and the marker connection, and copies the
                // identifying fields of each child.
                List<IPlatformRegisterInfo> copies = new List<IPlatformRegisterInfo>();
                foreach (IPlatformRegisterInfo regInfo in platformRegInfos)
                {
                    PlatformRegisterInfo clone = new PlatformRegisterInfo();
                    clone.Name = regInfo.Name;
                    clone.PlatformType = this.ClusterPlatformType;
                    clone.ConnectionType = InterfaceConnectionType.ConnectionTypeMarker;
                    regInfo.Children.ToList().ForEach((child) =>
                    {
                        // A child without IP, alias, MAC or board name cannot be searched for and
                        // is left out of the copy; a cluster whose children are all skipped
                        // continues with none.
                        if (string.IsNullOrEmpty(child.IPAddress) && string.IsNullOrEmpty(child.AliasName)
                            && string.IsNullOrEmpty(child.MACAddress) && string.IsNullOrEmpty(child.BoardName))
                        {
                            return;
                        }

                        PlatformRegisterInfo pu = new PlatformRegisterInfo();
                        pu.IPAddress = child.IPAddress;
                        pu.MACAddress = child.MACAddress;
                        pu.BoardName = child.BoardName;
                        pu.AliasName = child.AliasName;
                        pu.Name = child.Name;
                        pu.PlatformType = child.PlatformType;
                        pu.ConnectionType = child.ConnectionType;
                        pu.SerialNumber = child.SerialNumber;
                        pu.DSNumber = child.DSNumber;
                        clone.AddChild(pu);
                    });
                    copies.Add(clone);
                }

                List<IPlatformRegisterInfo> platformRegInfosToRegister = new List<IPlatformRegisterInfo>();
                this.RestoreMissingMemberProcessingUnitsInRecentHardware();

                foreach (IPlatformRegisterInfo clusterInfo in copies)
                {
                    // haveIP turns false if any child still lacks an IP after lookup, and such a
                    // cluster is dropped without a message.
                    bool haveIP = true;
                    foreach (IPlatformRegisterInfo child in clusterInfo.Children)
                    {
                        if (string.IsNullOrEmpty(child.IPAddress))
                        {
                            string ipAddress = string.Empty;
                            // Lookup order is board name, then alias, then MAC, each by a scan
                            // through GetIpAddressForSearchParameter, which returns an empty
                            // string when nothing answers.
                            if (!string.IsNullOrEmpty(child.BoardName))
                            {
                                ipAddress = this.GetIpAddressForSearchParameter(child.BoardName, Platform.SearchPattern.BoardName);
                            }
                            else if (!string.IsNullOrEmpty(child.AliasName))
                            {
                                ipAddress = this.GetIpAddressForSearchParameter(child.AliasName, Platform.SearchPattern.HostName);
                            }
                            else if (!string.IsNullOrEmpty(child.MACAddress))
                            {
                                ipAddress = this.GetIpAddressForSearchParameter(child.MACAddress, Platform.SearchPattern.MAC);
                            }

                            // The resolved address, possibly empty, is written into the copy so
                            // that the matching below works by IP.
                            child.IPAddress = ipAddress;
                            haveIP = haveIP && !string.IsNullOrEmpty(ipAddress);
                        }
                    }

                    if (haveIP)
                    {
                        // A registered cluster with the same number of members, each equal under
                        // the comparer, blocks registration with an error message.
                        bool isRegistered = this.GetEqualRegisteredClusterPlatform(clusterInfo) != null;
                        if (!isRegistered)
                        {
                            // Names already in use in recent hardware, against which
                            // CheckCustomNames tests clashes.
                            System.Collections.ArrayList usedNames = new System.Collections.ArrayList(this.GetRecentNames(null));
                            // CheckCustomNames reports its own errors; a failing cluster is then
                            // skipped with no further message here.
                            if (this.CheckCustomNames(clusterInfo, usedNames))
                            {
                                IPlatformRegisterInfo equalClusterInfo = this.GetEqualRecentClusterPlatform(clusterInfo);
                                if (equalClusterInfo != null)
                                {
                                    // An unnamed request inherits the recent cluster's name. For
                                    // example, a blank request matching recent "Bench1" becomes
                                    // "Bench1" and is flagged as coming from recent hardware.
                                    if (string.IsNullOrEmpty(clusterInfo.Name))
                                    {
                                        clusterInfo.Name = equalClusterInfo.Name;
                                        clusterInfo.Configuration[FromRecentHW] = true;
                                    }
                                    else
                                    {
                                        // A differently named request for hardware whose recent
                                        // cluster is active is refused; names are compared
                                        // ignoring case, so "bench1" and "Bench1" count as the
                                        // same.
                                        if ((string.Compare(equalClusterInfo.Name, clusterInfo.Name, true) != 0) && equalClusterInfo.Active)
                                        {
                                            MessageWrapper.SubmitAndForget(new ErrorEqualPlatformActiveButNotRegistered());
                                            continue;
                                        }
                                    }
                                }

                                // Any member already held by an active recent cluster blocks the
                                // whole cluster. Each conflicting member gets one message naming
                                // its first non-empty identifier in the order board name, alias,
                                // MAC, IP.
                                IEnumerable<IPlatformRegisterInfo> recentChildInfos = this.GetChildrenInConflictWithRecentHardware(clusterInfo);
                                if (recentChildInfos != null && recentChildInfos.Any())
                                {
                                    foreach (IPlatformRegisterInfo recentInfo in recentChildInfos)
                                    {
                                        BaseMessage error = null;

                                        if (!string.IsNullOrEmpty(recentInfo.BoardName))
                                        {
                                            error = new ErrorAlreadyRegisteredWithBoardName(recentInfo.BoardName);
                                        }
                                        else if (!string.IsNullOrEmpty(recentInfo.AliasName))
                                        {
                                            error = new ErrorAlreadyRegisteredWithAliasName(recentInfo.AliasName);
                                        }
                                        else if (!string.IsNullOrEmpty(recentInfo.MACAddress))
                                        {
                                            error = new ErrorAlreadyRegisteredWithMacAddress(recentInfo.MACAddress);
                                        }
                                        else if (!string.IsNullOrEmpty(recentInfo.IPAddress))
                                        {
                                            error = new ErrorAlreadyRegisteredWithIpAdress(recentInfo.IPAddress);
                                        }

                                        if (error != null)
                                        {
                                            MessageWrapper.SubmitAndForget(error);
                                        }
                                    }
                                    continue;
                                }
                                else
                                {
                                    platformRegInfosToRegister.Add(clusterInfo);
                                }
                            }
                        }
                        else
                        {
                            MessageWrapper.SubmitAndForget(new ErrorEqualPlatformAlreadyRegistered());
                        }
                    }
                }

                if (platformRegInfosToRegister.Any())
                {
                    // RegisterPlatformsInternal scans the accepted clusters, and only the detected
                    // ones come back for object creation.
                    IEnumerable<IPlatformRegisterInfo> registerInfos = this.RegisterPlatformsInternal(platformRegInfosToRegister);
                    if (registerInfos.Any())
                    {
                        platforms = this.CreatePlatformObjects(registerInfos);
                    }
                }
            }

            if (platforms != null)
            {
                FirePlatformRegistered(platforms);
            }
            return platforms;
        }

        /// <summary>
        /// Creates the platform objects.
        /// </summary>
        /// <param name="detectedPlatforms">The detected platforms.</param>
        /// <returns>Platform objects.</returns>
        private IEnumerable<IPlatformObject> CreatePlatformObjects(IEnumerable<IPlatformRegisterInfo> detectedPlatforms)
        {
            // Passes true as the second argument; ActivatePlatformInternal calls the two-argument
            // overload directly with its own updateRegInfo value.
            return this.CreatePlatformObjects(detectedPlatforms, true);
        }

        /// <summary>
        /// Activates the platform internal.
        /// </summary>
        /// <param name="platformInfo">The platform info.</param>
        /// <returns>
        /// The platform object.
        /// </returns>
        protected override IPlatformObject ActivatePlatformInternal(IPlatformRegisterInfo platformInfo)
        {
            IPlatformRegisterInfo regInfoToRegister = null;
            bool updateRegInfo = false;

            IEnumerable<IPlatformRegisterInfo> allRecentInfos = RegisterInfoServer.RecentHardware.GetItems(null, true);
            // Repairs recent clusters before use, so System_ entries, DSNumbers and member units
            // are complete for the checks below.
            this.RestoreMissingMemberProcessingUnitsInRecentHardware();

            // Two kinds of input are handled: a whole cluster, or a single processing unit that
            // needs a cluster around it.
            if (platformInfo.PlatformType == ClusterPlatformType)
            {
                // A cluster is taken only if none of its members is registered and every System_
                // entry can be matched to a child, with missing children pulled from recent
                // hardware.
                if (!this.IsAlreadyRegistered(platformInfo) &&
                    this.RestoreMissingChildrenOfClusterInfo(platformInfo))
                {
                    //check duplicate recent cluster children                        
                    bool containsDuplicateChild = platformInfo.Children.Any(child =>
                        allRecentInfos.Any(recentPU => recentPU.IPAddress == child.IPAddress &&
                        recentPU.PlatformType == child.PlatformType &&
                        recentPU.Name != child.Name));

                    //if no duplicate cluster children -> register
                    if (!containsDuplicateChild)
                    {
                        // No other recent unit of the same type may hold a member's IP under
                        // another name. For example, member "PU1" at address A is refused if
                        // recent unit "PU2" also has address A.
                        regInfoToRegister = platformInfo;
                        regInfoToRegister.Configuration[FromRecentHW] = true;
                        foreach (IPlatformRegisterInfo child in regInfoToRegister.Children)
                        {
                            child.Configuration[FromRecentHW] = true;
                        }
                    }
                }
            }
            else if (platformInfo.PlatformType == this.ProvidedPlatformType.ToString())
            {
                //validate if platform provided processing unit already exists in recent hardware list              
                if (!allRecentInfos.Any(recentPU => recentPU.IPAddress == platformInfo.IPAddress &&
                        recentPU.PlatformType == platformInfo.PlatformType &&
                        recentPU.Name != platformInfo.Name))
                {
                    //get all new recent cluster infos which contain platform provided processing unit
                    IEnumerable<IPlatformRegisterInfo> matchingClusterInfos =
                        allRecentInfos.Where(clusterInfo => clusterInfo.PlatformType == ClusterPlatformType &&
                            clusterInfo.Children.Any(child => child.IPAddress == platformInfo.IPAddress));

                    // An active recent cluster that contains this unit's IP takes precedence: the
                    // unit alone is not activated and null is returned.
                    if (matchingClusterInfos.Any(x => x.Active))
                    {
                        return null;
                    }
                    // Only the first matching cluster is considered. It is reused only if it has
                    // exactly one child and exactly one System_ entry, so a multi-member cluster
                    // is never activated from one unit.
                    IPlatformRegisterInfo matchingClusterInfo = matchingClusterInfos.FirstOrDefault();
                    if (matchingClusterInfo != null)
                    {
                        if (matchingClusterInfo.Children.Count() == 1)
                        {
                            if (this.GetClusterInfosSystemEntriesFromConfigrationAsRegInfo(matchingClusterInfo).Count != 1)
                            {
                                matchingClusterInfo = null;
                            }
                            else
                            {
                                matchingClusterInfo.Configuration[FromRecentHW] = true;
                                // The cluster's Active flag follows the unit's, and a change marks
                                // the record for updating in recent hardware.
                                if (matchingClusterInfo.Active != platformInfo.Active)
                                {
                                    updateRegInfo = true;
                                    matchingClusterInfo.Active = platformInfo.Active;
                                }
                            }
                        }
                        else
                        {
                            matchingClusterInfo = null;
                        }
                    }
                    else
                    {
                        // With no enclosing cluster, a new one wrapping only this unit is made. It
                        // gets a unique name based on the unit type that also avoids the unit's
                        // own name.
                        PlatformRegisterInfo newClusterInfo = new PlatformRegisterInfo();
                        newClusterInfo.PlatformType = this.ClusterPlatformType;
                        System.Collections.ArrayList usedNames = new System.Collections.ArrayList(this.GetRecentNames(null));
                        usedNames.Add(platformInfo.Name);
                        this.SetRegisterInfoUniqueName(newClusterInfo, usedNames, this.ProvidedPlatformType.ToString());
                        newClusterInfo.ConnectionType = InterfaceConnectionType.ConnectionTypeMarker;
                        newClusterInfo.AddChild(platformInfo);

                        // The wrapper is flagged false and the unit true, matching the one-unit
                        // wrappers built in GetWellConfiguredRecentClusterInfosWithMembers.
                        newClusterInfo.Configuration[FromRecentHW] = false;
                        platformInfo.Configuration[FromRecentHW] = true;
                        updateRegInfo = true;
                        matchingClusterInfo = newClusterInfo;
                    }

                    if (matchingClusterInfo != null)
                    {
                        // A reused or new cluster is dropped if any of its members is already
                        // registered.
                        bool isRegistered = this.IsAlreadyRegistered(matchingClusterInfo);

                        if (!isRegistered)
                        {
                            regInfoToRegister = matchingClusterInfo;
                        }
                    }
                }
            }

            IPlatformObject platform = null;
            if (regInfoToRegister != null)
            {
                // Built even when the scan below fails, because on that path the same handle is
                // kept for the connect event.
                IDisposable deviceHandle = Platform.CreatePlatformHandle(this.GetSearchPatternsForRegisterInfos(regInfoToRegister.Children), ProductFamily);

                if (Platform.ScanForPlatform(deviceHandle, false).Succeeded)
                {
                    regInfoToRegister.Configuration.Add("DeviceHandle", deviceHandle);
                    if (!regInfoToRegister.Configuration.Keys.Contains(FromRecentHW))
                    {
                        regInfoToRegister.Configuration[FromRecentHW] = true;
                    }

                    IPlatformRegisterInfo[] regInfos = new IPlatformRegisterInfo[]
                    {
                        regInfoToRegister
                    };
                    // updateRegInfo is true only when a wrapper was created or the Active flag
                    // changed, and it is passed on to creation.
                    platform = this.CreatePlatformObjects(regInfos, updateRegInfo).FirstOrDefault();
                }
                else if (!platfomsToRegisterViaEvent.Keys.Contains(regInfoToRegister.Name))
                {
                    // A new or changed record that cannot be reached now is first stored through
                    // AddToRegisterInfoServer without the FromRecentHW flag, so the cluster and
                    // its members exist in recent hardware when RegisterLazyRecentPlatform later
                    // searches by name.
                    if (updateRegInfo)
                    {
                        regInfoToRegister.Configuration.Remove(FromRecentHW);
                        AddToRegisterInfoServer(regInfoToRegister, true);
                    }
                    Platform.RegisterOnPlatformConnected(deviceHandle, RegisterLazyRecentPlatform);
                    platfomsToRegisterViaEvent.Add(regInfoToRegister.Name, deviceHandle);
                    MessageWrapper.SubmitAndForget(new InfoSmartPlatformWillBeAutoRegisteredViaEvent(regInfoToRegister.Name));
                }
            }

            // Null when nothing qualified, the scan failed, or creation returned no object.
            return platform;
        }

		protected override void Dispose(bool disposing)
		{
            // Repeated calls do nothing.
            if (Disposed)
            {
                return;
            }

			if (disposing)
			{
                // Every pending connect subscription is removed before the map is cleared, so the
                // handler no longer runs for this seeker.
                foreach (var lazyRecentPlatformInfo in platfomsToRegisterViaEvent)
                {
                    Platform.UnregisterOnPlatformConnected(lazyRecentPlatformInfo.Value, RegisterLazyRecentPlatform);
                }
                platfomsToRegisterViaEvent.Clear();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the register information comparer.
		/// </summary>
		/// <param name="mode">The mode.</param>
		/// <returns>
		///   the <see cref="IEqualityComparer{T}"/> which provides comparing <see cref="IPlatformRegisterInfo"/>s.
		/// </returns>
		protected override IEqualityComparer<IPlatformRegisterInfo> CreateRegisterInfoComparer(AssignmentMode mode)
        {
            // A new comparer per call, configured by the assignment mode; ApplyPlatformAssignment
            // uses it for all of its matching.
            return new SmartRegisterInfoComparer(mode);
        }

        /// <summary>
        /// Creates the register information for assignment.
        /// </summary>
        /// <param name="assignment">The assignment.</param>
        /// <returns>
        /// the <see cref="IPlatformRegisterInfo"/> instance for provided <see cref="IAssignmentInfo"/>s.
        /// </returns>
        protected override IPlatformRegisterInfo CreateRegisterInfoForAssignment(IAssignmentInfo assignment)
        {
            IPlatformRegisterInfo regInfo = null;
            // Only distributed assignments produce an info; every other mode returns null.
            if (assignment.Mode == AssignmentMode.Distributed)
            {
                //Distributed assignments always needs net client address
                if (assignment.Children.All(x => !string.IsNullOrEmpty(x.NetClient)))
                {
                    regInfo = new PlatformRegisterInfo();
                    regInfo.PlatformType = this.ClusterPlatformType;
                    regInfo.ConnectionType = assignment.ConnectionType;
                    assignment.Children.ToList().ForEach((child) =>
                    {
                        // Each child becomes a unit info through PlatformRegisterInfo.Create; the
                        // cluster itself gets no name here.
                        PlatformRegisterInfo regInfoChild = PlatformRegisterInfo.Create(child);
                        regInfo.AddChild(regInfoChild);
                    });
                }
            }
            return regInfo;
        }

        /// <summary>
        /// The platform seeker scans for connected platforms.
        /// </summary>
        /// <returns>
        /// A list of <see cref="IPlatformScanInformation"/> about all founded platform. If no platform is found, the list will be empty.
        /// </returns>
        public override IEnumerable<IPlatformScanInformation> ScanPlatforms()
        {
            List<IPlatformScanInformation> scanInformations = new List<IPlatformScanInformation>();
            IEnumerable<IDisposable> deviceHandles;
            // A failed multi-platform scan returns an empty list, not null.
            if (Platform.ScanForPlatforms(TimeSpan.Zero, this.ProductFamily, out deviceHandles).Succeeded)
            {
                foreach (var handle in deviceHandles)
                {
                    if (handle != null)
                    {
                        IEnumerable<IFunction<string, object>> platformInformations = null;
                        var result = Platform.GetPlatformInformation(handle, out platformInformations);
                        IFunction<string, object> platformInformation = null;
                        if (null != platformInformations)
                        {
                            // Only the first information record per handle is used, so each handle
                            // gives at most one scan entry.
                            platformInformation = platformInformations.FirstOrDefault();
                        }

                        if (result.Succeeded && platformInformation != null)
                        {
                            IPlatformScanInformation scanInformation = new PlatformScanInformation();
                            object value = platformInformation.Apply(PlatformInformationKeys.BoardName);
                            scanInformation.BoardName = (value != null) ? value.ToString() : string.Empty;
                            value = platformInformation.Apply(PlatformInformationKeys.MACAddress);
                            scanInformation.MACAddress = (value != null) ? value.ToString() : string.Empty;
                            // The IP value is cast to IPAddress first, so a value of any other
                            // type, such as a string, gives an empty IP.
                            value = platformInformation.Apply(PlatformInformationKeys.IPAddress) as IPAddress;
                            scanInformation.IPAddress = (value != null) ? value.ToString() : string.Empty;
                            value = platformInformation.Apply(PlatformInformationKeys.SerialNumber);
                            scanInformation.SerialNumber = (value != null) ? value.ToString() : string.Empty;
                            value = platformInformation.Apply(PlatformInformationKeys.SystemName);
                            scanInformation.SystemName = (value != null) ? value.ToString() : string.Empty;
                            value = platformInformation.Apply(PlatformInformationKeys.DSNumber);
                            scanInformation.DSNumber = (value != null) ? value.ToString() : string.Empty;
                            // This scan reports no installation path or version, so both are left
                            // empty.
                            scanInformation.InstallationPath = string.Empty;
                            scanInformation.Version = string.Empty;
                            scanInformations.Add(scanInformation);
                        }
                    }
                }
            }

            return scanInformations;
        }

        /// <summary>
        /// Handler for the platform-connected event subscribed in SeekRecentPlatforms and
        /// ActivatePlatformInternal. It registers the pending cluster whose members match the units
        /// reported by the connected handle.
        /// </summary>
        private void RegisterLazyRecentPlatform(Platform.NewPlatformEventArgs args)
        {
            IDisposable deviceHandle = args.PlatformHandle;
            IEnumerable<IFunction<string, object>> platformInformations = null;

            // The result is not checked; a null information list makes the handler do nothing.
            Platform.GetPlatformInformation(deviceHandle, out platformInformations);

            // Handles that are not in the pending map are ignored, so an event for hardware this
            // seeker is not waiting for has no effect.
            if (this.platfomsToRegisterViaEvent.ContainsValue(deviceHandle) && platformInformations != null)
            {
                IEnumerable<IPlatformRegisterInfo> allRecentInfos = RegisterInfoServer.RecentHardware.GetItems(null, true);
                List<IPlatformRegisterInfo> recentPuInfos = new List<IPlatformRegisterInfo>();
                foreach (IFunction<string, object> detectedPUInfo in platformInformations)
                {
                    // A unit that reports no IP address or MAC address leaves that value null.
                    string ipAddress = detectedPUInfo.Apply(PlatformInformationKeys.IPAddress)?.ToString();
                    string macAddress = detectedPUInfo.Apply(PlatformInformationKeys.MACAddress)?.ToString();
                    // Collects recent units of the provided type whose IP and MAC both equal a
                    // reported unit's values. A unit that reports no MAC matches only recent
                    // entries whose MAC is also null, not an empty string.
                    recentPuInfos.AddRange(allRecentInfos.Where(
                        x => (x.IPAddress == ipAddress) && (x.PlatformType == this.ProvidedPlatformType.ToString())
                         && (x.MACAddress == macAddress)));
                }

                if (recentPuInfos.Any())
                {
                    // Picks the first recent cluster of this type that contains one of those units
                    // by name and is still pending in the map.
                    IPlatformRegisterInfo recentClusterInfo = allRecentInfos.Where(
                        regInfo => regInfo.PlatformType == this.ClusterPlatformType &&
                                regInfo.Children.Any(child =>
                                    recentPuInfos.Any(detectedPuInfo => detectedPuInfo.Name == child.Name)))
                                .FirstOrDefault(x => this.platfomsToRegisterViaEvent.Keys.Contains(x.Name));

                    if (recentClusterInfo != null)
                    {
                        // An inactive cluster is not created, but it is still unsubscribed and
                        // removed below, so it is not retried.
                        if (recentClusterInfo.Active)
                        {
                            recentClusterInfo.Configuration.Add("DeviceHandle", deviceHandle);
                            if (!recentClusterInfo.Configuration.Keys.Contains(FromRecentHW))
                            {
                                recentClusterInfo.Configuration[FromRecentHW] = true;
                            }
                            if (recentClusterInfo.Children != null)
                            {
                                foreach (IPlatformRegisterInfo puInfo in recentClusterInfo.Children)
                                {
                                    if (!puInfo.Configuration.Keys.Contains(FromRecentHW))
                                    {
                                        puInfo.Configuration[FromRecentHW] = true;
                                    }
                                }
                            }
                            IEnumerable<IPlatformObject> platforms = null;

                            // Filtered lazily: an already registered cluster yields an empty
                            // sequence and no new object.
                            platforms = this.CreatePlatformObjects(
                                                    new IPlatformRegisterInfo[] { recentClusterInfo }.Where(x => this.IsAlreadyRegistered(x) == false));

                            if (platforms != null)
                            {
                                this.FirePlatformRegistered(platforms);
                            }
                        }
                        // Unsubscribes using the connected handle, while the map entry is removed
                        // by the cluster name; both refer to the same pending registration.
                        Platform.UnregisterOnPlatformConnected(deviceHandle, RegisterLazyRecentPlatform);
                        this.platfomsToRegisterViaEvent.Remove(recentClusterInfo.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the assignment.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="regInfoToAssing">The reg info to assign.</param>
        /// <returns>
        /// Returns true if validation at base level was successful, otherwise false.
        /// </returns>
        protected override bool ValidateAssignment(AssignmentMode mode, IPlatformRegisterInfo regInfoToAssing)
        {
            // Accepts every assignment; ApplyPlatformAssignment calls it before any matching.
            return true;
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        /// <returns><c>true</c> if the activation was successful; <c>false</c> otherwise</returns>
        protected override bool Activate()
        {
            if (this.ActiveInternal)
            {
                return true;
            }

            bool retval = true;

            try
            {
                // Startup seeking runs only when both flags are set; otherwise activation succeeds
                // without scanning.
                if (this.EnableStartupSeeking)
                {
                    List<InterfaceConnectionType> availableConnections = new List<InterfaceConnectionType>();
                    availableConnections.Add(InterfaceConnectionType.ConnectionTypeMarker);

                    if (this.SeekRecentPlatformsInternal)
                    {
                        retval = this.SeekRecentPlatformsWithTransaction(availableConnections);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during seeking becomes a false result instead of leaving the
                // method.
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Builds the list of clusters to try at startup: active recent clusters that pass the
        /// checks below, plus a one-unit wrapper for each active loose unit.
        /// </summary>
        private IEnumerable<IPlatformRegisterInfo> GetWellConfiguredRecentClusterInfosWithMembers()
        {
            List<IPlatformRegisterInfo> checkedInfos = new List<IPlatformRegisterInfo>();

            IEnumerable<IPlatformRegisterInfo> allRecentInfos = RegisterInfoServer.RecentHardware.GetItems(null, true);
            // Units of the provided type that share an IP with another unit of a different name.
            // For example, "A" and "B" at the same address are both listed, since each finds the
            // other.
            IEnumerable<IPlatformRegisterInfo> duplicatedPuInfos = allRecentInfos.Where(x => x.PlatformType == this.ProvidedPlatformType.ToString()
                                                            && allRecentInfos.Any(y => y.PlatformType == x.PlatformType && x.IPAddress == y.IPAddress && x.Name != y.Name));

            // Recent clusters of this type that are not yet registered. The query is lazy, so each
            // later use evaluates it again, including IsAlreadyRegistered.
            IEnumerable<IPlatformRegisterInfo> allRecentClusterInfos = RegisterInfoServer.RecentHardware.GetItems(null).Where(
                info => info.PlatformType == this.ClusterPlatformType && !this.IsAlreadyRegistered(info));


            foreach (var clusterInfo in allRecentClusterInfos)
            {
                if (clusterInfo.Active)
                {
                    // Parses the cluster's System_ entries into unit infos for the checks below.
                    IList<IPlatformRegisterInfo> systemsFromConfigAsRegInfo = this.GetClusterInfosSystemEntriesFromConfigrationAsRegInfo(clusterInfo);

                    // Every system entry must have an empty DSNumber or one that is a key of
                    // SupportedPlatformVariants, compared ignoring case; otherwise the else branch
                    // reports the unsupported variants and the cluster is skipped.
                    if (systemsFromConfigAsRegInfo.All(x => string.IsNullOrEmpty(x.DSNumber) || (this.SupportedPlatformVariants.Keys.Any(type => type.Equals(x.DSNumber, StringComparison.InvariantCultureIgnoreCase)))))
                    {
                        // A system entry with no recent unit of equal name, type and IP means the
                        // cluster is incomplete. One error is sent per missing unit, and the
                        // cluster is skipped.
                        IEnumerable<IPlatformRegisterInfo> systemsWithMissingProcessingUnit = systemsFromConfigAsRegInfo.Where(system => !allRecentInfos
                                                                    .Any(recent => recent.Name == system.Name && recent.PlatformType == system.PlatformType && recent.IPAddress == system.IPAddress));
                        if (systemsWithMissingProcessingUnit.Any())
                        {
                            foreach (var system in systemsWithMissingProcessingUnit)
                            {
                                this.MessageWrapper.SubmitAndForget(new ErrorMissingProcessingUnitEntry(clusterInfo.Name, system.Name, system.IPAddress));
                            }
                            continue;
                        }

                        // Members equal to a duplicated unit under the server comparer make the
                        // cluster ambiguous; it is skipped with one error per such member.
                        bool dupliceatedPUFound = clusterInfo.Children.Any(child => duplicatedPuInfos.Any(duplicate => this.RegisterInfoServer.Comparer.Equals(duplicate, child)));
                        if (dupliceatedPUFound)
                        {
                            foreach (var duplicate in clusterInfo.Children.Where(child => duplicatedPuInfos.Any(duplicate => this.RegisterInfoServer.Comparer.Equals(duplicate, child))))
                            {
                                this.MessageWrapper.SubmitAndForget(new ErrorDuplicatedRecentHardwareInformationsFound(duplicate.IPAddress));
                            }
                            continue;
                        }
                        else
                        {
                            checkedInfos.Add(clusterInfo);
                            foreach (var child in clusterInfo.Children)
                            {
                                // A member without DSNumber takes it from the first system entry
                                // that has the same non-empty serial number.
                                if (string.IsNullOrEmpty(child.DSNumber))
                                {
                                    foreach (var systemFromConfig in systemsFromConfigAsRegInfo)
                                    {
                                        if (!string.IsNullOrEmpty(systemFromConfig.SerialNumber) && systemFromConfig.SerialNumber.Equals(child.SerialNumber))
                                        {
                                            child.DSNumber = systemFromConfig.DSNumber;
                                            break;
                                        }
                                    }
                                }
                                child.Configuration[FromRecentHW] = true;
                            }
                        }
                    }
                    else
                    {
                        // Reports only entries that are both missing from recent hardware and of
                        // an unsupported variant. Distinct DSNumbers are joined with semicolons,
                        // e.g. "X;Y". A cluster whose unsupported entries all have recent units
                        // gives empty text and no message, but it is still skipped.
                        var systemsWithUnsupportedVariants = systemsFromConfigAsRegInfo.Where(
                                        system => (!allRecentInfos.Any(recent => recent.Name == system.Name && recent.PlatformType == system.PlatformType && recent.IPAddress == system.IPAddress)) &&
                                        (!this.SupportedPlatformVariants.Keys.Any(type => type.Equals(system.DSNumber, StringComparison.InvariantCultureIgnoreCase)))
                                        );

                        HashSet<string> dsNumbers = new HashSet<string>();
                        systemsWithUnsupportedVariants.ToList().ForEach(x => dsNumbers.Add(x.DSNumber));
                        string text = string.Empty;
                        dsNumbers.ToList().ForEach((item) => text += $"{item};");
                        text = text.TrimEnd(';');
                            
                        if(!string.IsNullOrEmpty(text))
                        { 
                            this.MessageWrapper.Submit(new InfoUnsupportedPlatformVariants(text));
                        }
                    }
                }
            }

            // Loose units are active units of the provided type that are not duplicated and not
            // named as a child of any unregistered recent cluster of this type. Each one gets a
            // new wrapper cluster with no name set.
            foreach (var pu in allRecentInfos.Where(pu => pu.Active && pu.PlatformType == this.ProvidedPlatformType.ToString()
                                                    && !duplicatedPuInfos.Contains(pu)
                                                    && !allRecentClusterInfos.Any(clusterInfo => clusterInfo.Children.Any(child => child.Name == pu.Name))))
            {
                PlatformRegisterInfo regInfo = new PlatformRegisterInfo();
                regInfo.PlatformType = this.ClusterPlatformType;
                regInfo.ConnectionType = InterfaceConnectionType.ConnectionTypeMarker;
                regInfo.AddChild(pu);
                checkedInfos.Add(regInfo);

                // The wrapper is flagged false and the unit true; SeekRecentPlatforms only sets
                // the flag when it is absent, so these values survive until creation.
                regInfo.Configuration[FromRecentHW] = false;
                pu.Configuration[FromRecentHW] = true;
            }

            return checkedInfos;
        }

        /// <summary>
        /// Gives one search pattern per unit, chosen by the first non-empty of IP, alias as host
        /// name, board name and MAC; a unit with none adds nothing. This order differs from the IP
        /// lookup in RegisterPlatforms, which tries board name before alias.
        /// </summary>
        private IEnumerable<Pair<string, Platform.SearchPattern>> GetSearchPatternsForRegisterInfos(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            List<Pair<string, Platform.SearchPattern>> patterns = new List<Pair<string, Platform.SearchPattern>>();
            foreach (IPlatformRegisterInfo puRegInfo in platformRegInfos)
            {
                if (!string.IsNullOrEmpty(puRegInfo.IPAddress))
                {
                    patterns.Add(new Pair<string, Platform.SearchPattern>(puRegInfo.IPAddress, Platform.SearchPattern.IpAddress));
                }
                else if (!string.IsNullOrEmpty(puRegInfo.AliasName))
                {
                    patterns.Add(new Pair<string, Platform.SearchPattern>(puRegInfo.AliasName, Platform.SearchPattern.HostName));
                }
                else if (!string.IsNullOrEmpty(puRegInfo.BoardName))
                {
                    patterns.Add(new Pair<string, Platform.SearchPattern>(puRegInfo.BoardName, Platform.SearchPattern.BoardName));
                }
                else if (!string.IsNullOrEmpty(puRegInfo.MACAddress))
                {
                    patterns.Add(new Pair<string, Platform.SearchPattern>(puRegInfo.MACAddress, Platform.SearchPattern.MAC));
                }
            }

            return patterns;
        }

        /// <summary>
        /// Adds to register information server.
        /// </summary>
        /// <param name="regInfo">The reg information.</param>
        /// <param name="updateRecent">if set to <c>true</c> [update recent].</param>
        protected override void AddToRegisterInfoServer(IPlatformRegisterInfo regInfo, bool updateRecent)
        {
            // The info must be the concrete PlatformRegisterInfo type; its platform type is forced
            // to the cluster type before storing.
            PlatformRegisterInfo platformInfo = regInfo as PlatformRegisterInfo;
            platformInfo.PlatformType = this.ClusterPlatformType;

            // i numbers the System_ keys in child order, so a two-member cluster writes System_0
            // and System_1.
            int i = 0;
            foreach (IPlatformRegisterInfo puRegInfo in platformInfo.Children)
            {
                // A unit at an IP already in recent hardware takes the stored name, which keeps
                // names stable across registrations.
                IPlatformRegisterInfo recentPuInfo = RegisterInfoServer.RecentHardware.GetItems(new PlatformType[] { this.ProvidedPlatformType })
                                                    .Where(x => puRegInfo.IPAddress == x.IPAddress).FirstOrDefault();

                if (recentPuInfo != null)
                {
                    puRegInfo.Name = recentPuInfo.Name;
                    puRegInfo.Configuration[FromRecentHW] = true;
                }

                // Six fields in fixed order: name;type;IP;MAC;serial;DSNumber, e.g.
                // "PU1;T;A;M;S;D". The parsers read them back by position.
                string systemInfo = puRegInfo.Name + ";" + puRegInfo.PlatformType + ";" +
                                        puRegInfo.IPAddress + ";" + puRegInfo.MACAddress + ";" + puRegInfo.SerialNumber + ";" + puRegInfo.DSNumber;

                // Remove then Add replaces any earlier value stored under this key.
                platformInfo.Configuration.Remove(SystemPrefix + i);
                platformInfo.Configuration.Add(SystemPrefix + i, systemInfo);

                // The unit is stored without the FromRecentHW flag and with its DSNumber copied
                // into its configuration, where RestoreDSNumberEntry can recover it later.
                puRegInfo.Configuration.Remove(FromRecentHW);
                puRegInfo.Configuration.Remove("DSNumber");
                puRegInfo.Configuration.Add("DSNumber", puRegInfo.DSNumber);

                // Each unit is stored in recent hardware before the cluster itself is added.
                RegisterInfoServer.RecentHardware.AddItems(new IPlatformRegisterInfo[] { puRegInfo });
                i++;
            }

            RegisterInfoServer.AddRegisterInfo(new IPlatformRegisterInfo[] { platformInfo }, updateRecent);
        }

        /// <summary>
        /// Determines whether the platform is already registered or not.
        /// </summary>
        /// <param name="platformInfo">The platform information.</param>
        /// <returns><c>true</c> if the platform is already registered, <c>false</c> otherwise.</returns>
        protected override bool IsAlreadyRegistered(IPlatformRegisterInfo platformInfo)
        {
            // True when any member matches a member of a registered cluster of this type; a
            // cluster with no children never counts as registered.
            return this.GetAlreadyRegisteredProcessingUnits(platformInfo).Any();
        }

        /// <summary>
        /// Gathers the members of every registered cluster of this type and returns the requested
        /// cluster's children that match one of them.
        /// </summary>
        private IEnumerable<IPlatformRegisterInfo> GetAlreadyRegisteredProcessingUnits(IPlatformRegisterInfo clusterRegisterInfo)
        {
            List<IPlatformRegisterInfo> processingUnits = new List<IPlatformRegisterInfo>();

            foreach (IPlatformRegisterInfo registeredPlatform in RegisterInfoServer.RegisteredPlatforms.Where(x => x.PlatformType == this.ClusterPlatformType.ToString()))
            {
                processingUnits.AddRange(registeredPlatform.Children);
            }

            return this.GetMatchingChildrenFromCollection(clusterRegisterInfo, processingUnits);
        }

        /// <summary>
        /// Returns the requested cluster's children that match a recent unit of the provided type.
        /// </summary>
        private IEnumerable<IPlatformRegisterInfo> GetRecentHardwareProcessingUnits(IPlatformRegisterInfo clusterRegisterInfo)
        {
            return this.GetMatchingChildrenFromCollection(
                clusterRegisterInfo,
                RegisterInfoServer.RecentHardware.GetItems(null).Where(
                    x => x.PlatformType == this.ProvidedPlatformType.ToString()));
        }

        /// <summary>
        /// For each child, its first non-empty identifier picks the rule: IP exact, alias resolved
        /// by DNS, MAC exact, or board name resolved by a scan. A match adds the child once and
        /// ends its inner loop.
        /// </summary>
        private IEnumerable<IPlatformRegisterInfo> GetMatchingChildrenFromCollection(IPlatformRegisterInfo clusterRegisterInfo, IEnumerable<IPlatformRegisterInfo> collection)
        {
            List<IPlatformRegisterInfo> result = new List<IPlatformRegisterInfo>();
            // No children, or a null first child, gives an empty result.
            if (clusterRegisterInfo.Children != null && clusterRegisterInfo.Children.Any() && clusterRegisterInfo.Children.FirstOrDefault() != null)
            {
                foreach (IPlatformRegisterInfo processingUnit in clusterRegisterInfo.Children)
                {
                    foreach (IPlatformRegisterInfo registeredProcessingUnit in collection)
                    {
                        if (!string.IsNullOrEmpty(processingUnit.IPAddress))
                        {
                            // With an IP, a differing address or a unit type other than the
                            // provided type moves on to the next collection entry.
                            if (registeredProcessingUnit.IPAddress != processingUnit.IPAddress)
                            {
                                continue;
                            }
                            else
                            {
                                if (this.ProvidedPlatformType.ToString() != processingUnit.PlatformType)
                                {
                                    continue;
                                }
                                else
                                {
                                    result.Add(processingUnit);
                                }
                            }
                            break;
                        }
                        else if (!string.IsNullOrEmpty(processingUnit.AliasName))
                        {
                            // DNS is queried again for each collection entry; an unresolved alias
                            // never matches, and the address comparison ignores case.
                            string iPAddress = this.GetIpAddressForAliasName(processingUnit.AliasName);
                            if (string.IsNullOrEmpty(iPAddress) || !iPAddress.Equals(registeredProcessingUnit.IPAddress, StringComparison.CurrentCultureIgnoreCase))
                            {
                                continue;
                            }
                            else
                            {
                                result.Add(processingUnit);
                            }
                            break;
                        }
                        else if (!string.IsNullOrEmpty(processingUnit.MACAddress))
                        {
                            if (registeredProcessingUnit.MACAddress != processingUnit.MACAddress)
                            {
                                continue;
                            }
                            else
                            {
                                if (this.ProvidedPlatformType.ToString() != processingUnit.PlatformType)
                                {
                                    continue;
                                }
                                else
                                {
                                    result.Add(processingUnit);
                                }
                            }
                            break;
                        }
                        else if (!string.IsNullOrEmpty(processingUnit.BoardName))
                        {
                            // A board name causes a network scan for every collection entry. An
                            // unresolved board gives an empty string, which equals only entries
                            // whose IP is also empty.
                            string ipAddress = this.GetIpAddressForSearchParameter(processingUnit.BoardName, Platform.SearchPattern.BoardName);

                            if (registeredProcessingUnit.IPAddress == ipAddress)
                            {
                                if (this.ProvidedPlatformType.ToString() != processingUnit.PlatformType)
                                {
                                    continue;
                                }
                                else
                                {
                                    result.Add(processingUnit);
                                }
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        private IPlatformRegisterInfo GetEqualRegisteredClusterPlatform(IPlatformRegisterInfo clusterInfo)
        {
            // Equal means the cluster type, the same member count, and every requested member
            // equal to some registered member under the comparer.
            return RegisterInfoServer.RegisteredPlatforms.
                FirstOrDefault(
                registered => registered.PlatformType == this.ClusterPlatformType &&
                registered.Children.Count() == clusterInfo.Children.Count() &&
                clusterInfo.Children.All(
                    child => registered.Children.Any(
                            registeredChild => RegisterInfoServer.Comparer.Equals(registeredChild, child))));
        }

        private IPlatformRegisterInfo GetEqualRecentClusterPlatform(IPlatformRegisterInfo clusterInfo)
        {
            // Also requires the recent cluster's child count to equal its own System_ entry count,
            // so incomplete recent clusters never match. A child with an IP, or without a board
            // name, is compared by the comparer; a child with only a board name is resolved by a
            // scan and compared by IP.
            return RegisterInfoServer.RecentHardware.GetItems(null, true).FirstOrDefault(
                recent => recent.PlatformType == this.ClusterPlatformType &&
                recent.Children.Count() == clusterInfo.Children.Count() &&
                recent.Children.Count() == this.GetClusterInfosSystemEntriesFromConfigrationAsRegInfo(recent).Count &&
                clusterInfo.Children.All(
                    child => recent.Children.Any(
                            recentChild => !string.IsNullOrEmpty(child.IPAddress) || string.IsNullOrEmpty(child.BoardName) ?
                                RegisterInfoServer.Comparer.Equals(recentChild, child) :
                                this.GetIpAddressForSearchParameter(child.BoardName, Platform.SearchPattern.BoardName) == recentChild.IPAddress
                            )));
        }

        private IEnumerable<IPlatformRegisterInfo> GetChildrenInConflictWithRecentHardware(IPlatformRegisterInfo clusterInfo)
        {
            List<IPlatformRegisterInfo> result = new List<IPlatformRegisterInfo>();
            IPlatformRegisterInfo clusterRegInfo = this.GetEqualRecentClusterPlatform(clusterInfo);

            bool equalPlatformAlreadyExistsInRecentHardware = false;

            // No equal recent cluster, or an equal one whose members are already registered, means
            // every child is checked against active recent clusters; an equal and unregistered
            // recent cluster yields no conflicts.
            if (clusterRegInfo == null)
            {
                equalPlatformAlreadyExistsInRecentHardware = true;
            }
            else
            {
                equalPlatformAlreadyExistsInRecentHardware = this.GetAlreadyRegisteredProcessingUnits(clusterRegInfo).Any();
            }

            if (equalPlatformAlreadyExistsInRecentHardware)
            {
                result.AddRange(clusterInfo.Children.Where(child =>
                {
                    // A child known only by board name cannot be checked without its IP and is
                    // never reported.
                    if ((!string.IsNullOrEmpty(child.BoardName)) && string.IsNullOrEmpty(child.IPAddress))
                    {
                        return false;
                    }

                    if ((!string.IsNullOrEmpty(child.AliasName)) && string.IsNullOrEmpty(child.IPAddress))
                    {
                        // A clone receives the DNS-resolved IP so the comparer can match by
                        // address without changing the child; an alias that cannot be resolved
                        // counts as no conflict.
                        IPlatformRegisterInfo tempRegInfo = (child as PlatformRegisterInfo).Clone() as IPlatformRegisterInfo;
                        string iPAddress = this.GetIpAddressForAliasName(child.AliasName);
                        if (!string.IsNullOrEmpty(iPAddress))
                        {
                            tempRegInfo.IPAddress = iPAddress;
                            if ((RegisterInfoServer.RecentHardware.GetItems(null).Where(recentCluster => this.ClusterPlatformType.Equals(recentCluster.PlatformType) && recentCluster.Active
                                  && recentCluster.Children.Any(recent => this.RegisterInfoServer.Comparer.Equals(recent, tempRegInfo)))
                                                        .FirstOrDefault()) != null)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Any other child conflicts when some active recent cluster of this type
                        // holds an equal member.
                        if ((RegisterInfoServer.RecentHardware.GetItems(null).Where(recentCluster => this.ClusterPlatformType.Equals(recentCluster.PlatformType) && recentCluster.Active
                              && recentCluster.Children.Any(recent => this.RegisterInfoServer.Comparer.Equals(recent, child)))
                                                    .FirstOrDefault()) != null)
                        {
                            return true;
                        }
                    }
                    return false;
                }));
            }
            return result;
        }

        private string GetIpAddressForAliasName(string aliasName)
        {
            string ipAddress = null;
            try
            {
                IPAddress ip = null;
                // Returns the first address DNS gives, or null when there is none or resolution
                // throws; an IP literal passed as the alias comes back as itself.
                ip = Dns.GetHostAddresses(aliasName).FirstOrDefault();
                ipAddress = ip?.ToString();
            }
            catch (Exception)
            { 
                // cannot resolve IP Address
            }

            return ipAddress;
        }

        private string GetIpAddressForSearchParameter(string searchParam, Platform.SearchPattern pattern)
        {
            // Starts empty, so every failure path returns an empty string and never null.
            string ipAddress = string.Empty;
            try
            {
                Pair<string, Platform.SearchPattern> regInfo = new Pair<string, Platform.SearchPattern>(searchParam, pattern);

                // The handle is disposed after the lookup because only the address is needed from
                // it.
                using (var detectPlatformHandle = Platform.CreatePlatformHandle(new Pair<string, Platform.SearchPattern>[] { regInfo }, this.ProductFamily))
                {
                    if (Platform.ScanForPlatform(detectPlatformHandle).Succeeded && detectPlatformHandle != null)
                    {
                        IEnumerable<IFunction<string, object>> startPara = null;
                        if (Platform.GetPlatformInformation(detectPlatformHandle, out startPara).Succeeded && startPara != null)
                        {
                            IFunction<string, object> hwInfo = null;
                            // The information key is the pattern's enum name, and the match
                            // ignores case. A record without that key throws on ToString and ends
                            // in the empty result.
                            hwInfo = startPara.Where(x => string.Compare(x.Apply(pattern.ToString()).ToString(), searchParam, true) == 0).FirstOrDefault();

                            if (hwInfo != null)
                            {
                                // A value that is not an IPAddress throws here, which the catch
                                // below turns into the empty result.
                                ipAddress = (hwInfo.Apply(PlatformInformationKeys.IPAddress) as IPAddress).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { 
            }

            return ipAddress;
        }

        /// <summary>
        /// Repairs DSNumber data on one recent info: the property from its configuration, and
        /// malformed System_ entries from the children.
        /// </summary>
        private void RestoreDSNumberEntry(IPlatformRegisterInfo regInfo)
        {
            // An empty DSNumber is taken back from the DSNumber configuration entry that
            // AddToRegisterInfoServer writes, provided it holds a string.
            if (string.IsNullOrEmpty(regInfo.DSNumber))
            {
                if (regInfo.Configuration.TryGetValue("DSNumber", out object dsNumber) && dsNumber != null && dsNumber is string)
                {
                    regInfo.DSNumber = dsNumber.ToString();
                }
            }

            // Replacements are collected first because the configuration is being enumerated in
            // the loop.
            var entries = new Dictionary<string, object>();
            foreach (var entry in regInfo.Configuration.Where(entry => entry.Key.StartsWith(SystemPrefix)))
            {
                var key = entry.Key;
                var name = string.Empty;
                var platformType = string.Empty;
                var ipAddress = string.Empty;
                var macAddress = string.Empty;
                var serialNumber = string.Empty;
                var dSNumber = string.Empty;

                // Only entries that fail to parse are rebuilt. A five-field entry "n;t;A;m;s"
                // throws at index 5 after the first five are read, and with a child at IP A whose
                // DSNumber is D it becomes "n;t;A;m;s;D".
                try
                {
                    var information = (entry.Value as string).Split(';');
                    name = information[0];
                    platformType = information[1];
                    ipAddress = information[2];
                    macAddress = information[3];
                    serialNumber = information[4];
                    dSNumber = information[5];
                }
                catch (Exception)
                {
                    // An entry with fewer fields leaves the IP empty, which then matches only a
                    // child whose IP is also empty.
                    IPlatformRegisterInfo recentSystem = regInfo.Children.Where(x => x.IPAddress == ipAddress).FirstOrDefault();
                    if (recentSystem != null && !string.IsNullOrEmpty(recentSystem.DSNumber))
                    {
                        string newValue = name + ";" + platformType + ";" + ipAddress + ";" + macAddress + ";" + serialNumber + ";" + recentSystem.DSNumber;
                        entries.Add(key, newValue);
                    }
                }
            }

            // Recent hardware is updated only when some System_ entry was rebuilt.
            if (entries.Count > 0)
            {
                foreach (var key in entries.Keys)
                {
                    object newValue = string.Empty;
                    if (entries.TryGetValue(key, out newValue))
                    {
                        regInfo.Configuration.Remove(key);
                        regInfo.Configuration.Add(key, newValue);
                    }
                }

                List<IPlatformRegisterInfo> changedRecentInfos = new List<IPlatformRegisterInfo>();
                changedRecentInfos.Add(regInfo);
                RegisterInfoServer.RecentHardware.UpdateItems(changedRecentInfos);
            }
        }

        /// <summary>
        /// Brings recent hardware up to date before clusters are read: DSNumbers first, then member
        /// units listed in System_ entries but missing as recent units.
        /// </summary>
        private void RestoreMissingMemberProcessingUnitsInRecentHardware()
        {
            IEnumerable<IPlatformRegisterInfo> allRecentInfos = this.RegisterInfoServer.RecentHardware.GetItems(null, true);

            // DSNumber repair covers this seeker's clusters and a fixed list of further platform
            // types, repairing each member before its cluster.
            var recentClusterInfos = allRecentInfos.Where(recentClusterInfo => recentClusterInfo.PlatformType == this.ClusterPlatformType ||
                                                                                recentClusterInfo.PlatformType == PlatformType.SCALEXIO.ToString() ||
                                                                                recentClusterInfo.PlatformType == PlatformType.ETKm.ToString() ||
                                                                                recentClusterInfo.PlatformType == PlatformType.LAB.ToString() ||
                                                                                recentClusterInfo.PlatformType == PlatformType.SCALEXIOtwelve.ToString() ||
                                                                                recentClusterInfo.PlatformType == PlatformType.SimphonyPark.ToString());

            foreach (var recentClusterInfo in recentClusterInfos)
            {
                foreach (var member in recentClusterInfo.Children)
                {
                    this.RestoreDSNumberEntry(member);
                }
                
                this.RestoreDSNumberEntry(recentClusterInfo);
            }


            // Then each cluster of this type with fewer children than System_ entries gets its
            // missing units back.
            IEnumerable<IPlatformRegisterInfo> allRecentClusterInfos = allRecentInfos.Where(recentClusterInfo => recentClusterInfo.PlatformType == this.ClusterPlatformType);
            if (allRecentClusterInfos.Any())
            {
                List<IPlatformRegisterInfo> puToRecentHardware = new List<IPlatformRegisterInfo>();
                List<IPlatformRegisterInfo> regInfosToUpdate = new List<IPlatformRegisterInfo>();
                foreach (var recentClusterInfo in allRecentClusterInfos)
                {
                    IList<IPlatformRegisterInfo> systemsFromConfigAsRegInfo = this.GetClusterInfosSystemEntriesFromConfigrationAsRegInfo(recentClusterInfo);
                    if (recentClusterInfo.Children.Count() < systemsFromConfigAsRegInfo.Count())
                    {
                        // A system entry is missing when no recent unit of the provided type has
                        // its name. It is added only if no such unit has its IP either and the IP
                        // is not empty, so a unit renamed in recent hardware is not added twice.
                        foreach (var missingSystem in systemsFromConfigAsRegInfo.Where(system => !allRecentInfos.Any(
                            recentPuRegInfo => recentPuRegInfo.Name == system.Name && recentPuRegInfo.PlatformType == this.ProvidedPlatformType.ToString())))
                        {
                            if ((allRecentInfos.Where(recentInfo => recentInfo.IPAddress == missingSystem.IPAddress && recentInfo.PlatformType == this.ProvidedPlatformType.ToString())
                                 .FirstOrDefault() == null) && (missingSystem.IPAddress != string.Empty))
                            {
                                puToRecentHardware.Add(missingSystem);
                                recentClusterInfo.AddChild(missingSystem);
                                regInfosToUpdate.Add(recentClusterInfo);
                            }
                        }
                    }
                }
                // New units are added before the changed clusters are updated.
                this.RegisterInfoServer.RecentHardware.AddItems(puToRecentHardware);
                this.RegisterInfoServer.RecentHardware.UpdateItems(regInfosToUpdate);
            }
        }

        /// <summary>
        /// Adds children for System_ entries that no child covers by IP, taking recent units with
        /// the same IP and name; returns true only when children and entries end up equal in
        /// number.
        /// </summary>
        private bool RestoreMissingChildrenOfClusterInfo(IPlatformRegisterInfo clusterInfo)
        {
            IList<IPlatformRegisterInfo> systemsFromConfigAsRegInfo = this.GetClusterInfosSystemEntriesFromConfigrationAsRegInfo(clusterInfo);

            if (clusterInfo.Children.Count() < systemsFromConfigAsRegInfo.Count())
            {
                foreach (var systemEntryAsRegInfo in systemsFromConfigAsRegInfo)
                {
                    if (!clusterInfo.Children.Any(child => child.IPAddress == systemEntryAsRegInfo.IPAddress))
                    {
                        IPlatformRegisterInfo matchingPU = RegisterInfoServer.RecentHardware.GetItems(null).Where(
                            recentInfo => recentInfo.IPAddress == systemEntryAsRegInfo.IPAddress &&
                            recentInfo.PlatformType == this.ProvidedPlatformType.ToString()).FirstOrDefault();

                        // A recent unit at that IP under another name, or none, is reported with a
                        // dialog error, and the child stays missing, so the count test returns
                        // false.
                        if (matchingPU != null && matchingPU.Name == systemEntryAsRegInfo.Name)
                        {
                            clusterInfo.AddChild(matchingPU);
                        }
                        else
                        {
                            this.MessageWrapper.Submit(new ErrorMemberProcessingUnitHasUnexpectedValuesWithDialog(clusterInfo.Name, systemEntryAsRegInfo.IPAddress));
                        }
                    }
                }
            }
            // A cluster that already has more children than entries also returns false.
            return clusterInfo.Children.Count() == systemsFromConfigAsRegInfo.Count();
        }

        /// <summary>
        /// Parses each System_ entry into a unit info that carries the cluster's Active flag and
        /// connection type.
        /// </summary>
        private IList<IPlatformRegisterInfo> GetClusterInfosSystemEntriesFromConfigrationAsRegInfo(IPlatformRegisterInfo clusterInfo)
        {
            var systemEntries = new List<IPlatformRegisterInfo>();
            foreach (var entry in clusterInfo.Configuration.Where(entry => entry.Key.StartsWith(SystemPrefix)))
            {
                var name = string.Empty;
                var platformType = string.Empty;
                var ipAddress = string.Empty;
                var macAddress = string.Empty;
                var serialNumber = string.Empty;
                var dSNumber = string.Empty;

                try
                {
                    // A non-string value or fewer than five fields throws, and that entry is
                    // skipped; five fields take PlatformTypeToDSNumber as DSNumber, six or more
                    // take the sixth field, e.g. "PU1;T;A;M;S" gets the default.
                    var information = (entry.Value as string).Split(';');
                    name = information[0];
                    platformType = information[1];
                    ipAddress = information[2];
                    macAddress = information[3];
                    serialNumber = information[4];
                    if (information.Length >= 6)
                    {
                        dSNumber = information[5];
                    }
                    else
                    {
                        dSNumber = this.PlatformTypeToDSNumber;
                    }
                }
                catch (Exception)
                {
                    continue; 
                }

                var regInfo = new PlatformRegisterInfo();
                regInfo.Active = clusterInfo.Active;
                regInfo.ConnectionType = clusterInfo.ConnectionType;
                regInfo.Name = name;
                regInfo.PlatformType = platformType;
                regInfo.IPAddress = ipAddress;
                regInfo.MACAddress = macAddress;
                regInfo.SerialNumber = serialNumber;
                regInfo.DSNumber = dSNumber;

                systemEntries.Add(regInfo);
            }
            return systemEntries;
        }

        /// <summary>
        /// Applies the platform assignment.
        /// </summary>
        /// <param name="oldAssignmentInfo">The old assignment information.</param>
        /// <param name="platform">The platform.</param>
        /// <returns>
        /// The new platform.
        /// </returns>
        protected override IPlatformObject ApplyPlatformAssignment(IAssignmentInfo oldAssignmentInfo, IPlatformObject platform)
        {
            IPlatformObject assignedPlatform = null;

            IPlatformAssignment2 assignment = platform as IPlatformAssignment2;
            // The platform must implement IPlatformAssignment2, since its assignment is read at
            // once; the info built from it is given the cluster type.
            var regInfoFromAssignmentInfo = PlatformRegisterInfo.Create(assignment.AssignmentInfo);
            regInfoFromAssignmentInfo.PlatformType = this.ClusterPlatformType;

            if (!ValidateAssignment(assignment.AssignmentInfo.Mode, regInfoFromAssignmentInfo))
            {
                return null;
            }

            // The comparer for the assignment's mode is used for all matching below instead of the
            // server's comparer.
            IEqualityComparer<IPlatformRegisterInfo> comparer = this.CreateRegisterInfoComparer(assignment.AssignmentInfo.Mode);
            IEnumerable<IPlatformRegisterInfo> matchingPlatformInfos = RegisterInfoServer.RegisteredPlatforms.Where(x => comparer.Equals(x, regInfoFromAssignmentInfo));
            if (matchingPlatformInfos != null && matchingPlatformInfos.Count() > 0)
            {
                // An already registered platform whose info matches, whose object name equals the
                // info name, and that AssignmentHelper accepts as assignable is reused without
                // registering.
                assignedPlatform = PlatformObjectManager.GetRegisteredPlatforms(
                                              (IPlatformObject po) =>
                                              {
                                                  return matchingPlatformInfos.Any((IPlatformRegisterInfo x) =>
                                                  {
                                                      return string.Equals(x.Name, po.PoName)
                                                              && AssignmentHelper.IsAssignablePlatform(po, FeatureManager);
                                                  });
                                              })
                                              .FirstOrDefault();
            }

            // Registration is tried only when nothing was reused and the assignment has children
            // or an undefined mode.
            if ((assignedPlatform == null) &&
                ((assignment == null) ||
                (assignment.AssignmentInfo.Children.Count() != 0) ||
                (assignment.AssignmentInfo.Mode == AssignmentMode.Undefined)))
            {
                // Null for anything but a distributed assignment whose children all have net
                // clients, which ends the attempt.
                IPlatformRegisterInfo regInfo = this.CreateRegisterInfoForAssignment(assignment.AssignmentInfo);

                if (regInfo != null)
                {
                    // The equal recent cluster is preferred, so its name and children are checked;
                    // otherwise the new info is checked itself.
                    IPlatformRegisterInfo clusterInfoToRegister = this.GetEqualRecentClusterPlatform(regInfo);
                    bool equalPlatformAlreadyExistsInRecentHardware = true;
                    if (clusterInfoToRegister == null)
                    {
                        clusterInfoToRegister = regInfo;
                        equalPlatformAlreadyExistsInRecentHardware = false;
                    }

                    // A child conflicts when an active recent cluster holds an equal member,
                    // unless that cluster is the equal recent cluster found above, matched by name
                    // ignoring case.
                    var childrenInConflict = clusterInfoToRegister.Children.Where(
                                                        child =>
                                                        {
                                                            IPlatformRegisterInfo recentClusterInfo = RegisterInfoServer.RecentHardware.GetItems(null).Where(recentCluster => ClusterPlatformType.Equals(recentCluster.PlatformType) && recentCluster.Active
                                                                && recentCluster.Children.Any(recent => comparer.Equals(recent, child))).FirstOrDefault();
                                                            if (recentClusterInfo != null)
                                                            {
                                                                if (equalPlatformAlreadyExistsInRecentHardware &&
                                                                   recentClusterInfo.Name.Equals(clusterInfoToRegister.Name, StringComparison.InvariantCultureIgnoreCase))
                                                                {
                                                                    return false;
                                                                }
                                                                else
                                                                {
                                                                    return true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                return false;
                                                            }
                                                        });

                    if (childrenInConflict.Any())
                    {
                        foreach (var puInfoInConflict in childrenInConflict)
                        {
                            // One platform type gets the processor-board wording and all others
                            // the processing-unit wording, followed by one overall connect-failed
                            // message.
                            if (puInfoInConflict.PlatformType == PlatformType.ETKm.ToString())
                            {
                                MessageWrapper.SubmitAndForget(new ErrorProcessorBoardToAssingIsAlreadyRegisteredAsAMemberOfAnotherPlatform(puInfoInConflict.Name));
                            }
                            else
                            {
                                MessageWrapper.SubmitAndForget(new ErrorProcessingUnitToAssingIsAlreadyRegisteredAsAMemberOfAnotherPlatform(puInfoInConflict.Name));
                            }
                        }
                        MessageWrapper.SubmitAndForget(new ErrorPlatformConnectedFailed(this.ProvidedPlatformType.ToString()));
                    }
                    else
                    {
                        // Registration runs inside a connect transaction that is finished with the
                        // platform's name on success and cancelled when no matching object comes
                        // back.
                        using (TransactionHelper helper = new TransactionHelper(FeatureManager as ITransactionState, TransactionType.PlatformConnect))
                        {
                            if (helper.RequestTransaction(new EmptyEnumerable<string>())
                                && helper.StartTransaction())
                            {
                                // Registers the assignment's info, not the recent cluster, so
                                // RegisterPlatforms applies all of its name and conflict checks
                                // again.
                                IEnumerable<IPlatformObject> platforms = RegisterPlatforms(new IPlatformRegisterInfo[] { regInfo });

                                if (platforms != null)
                                {
                                    // Only the object whose stored info equals the assignment info
                                    // under the mode comparer counts.
                                    platforms = platforms.Where(x => comparer.Equals(((IPlatformRegister)x).RegisterInfo, regInfoFromAssignmentInfo));
                                    if (platforms == null)
                                    {
                                        return null;
                                    }
                                    assignedPlatform = platforms.FirstOrDefault();

                                    if (assignedPlatform != null)
                                    {
                                        helper.FinishTransaction(new string[] { assignedPlatform.PoName });
                                    }
                                    else
                                    {
                                        helper.CancelTransaction();
                                    }
                                }
                                else
                                {
                                    // When nothing was registered, a connect-failed message is
                                    // added only if some, but not all, children conflict with
                                    // recent hardware.
                                    IEnumerable<IPlatformRegisterInfo> childrenInConflictWithRecentHW = this.GetChildrenInConflictWithRecentHardware(clusterInfoToRegister);
                                    if ((childrenInConflictWithRecentHW != null) && (childrenInConflictWithRecentHW.Any()) && (clusterInfoToRegister.Children.Count() != childrenInConflictWithRecentHW.Count()))
                                    {
                                        MessageWrapper.SubmitAndForget(new ErrorPlatformConnectedFailed(this.ProvidedPlatformType.ToString()));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (assignedPlatform != null)
            {
                // The result is recorded on the assignment only when a platform was found or
                // registered.
                assignment.SetAssignedPlatform(assignedPlatform);
            }

            return assignedPlatform;
        }

        /// <summary>
        /// Determines whether the specified register information is valid.
        /// </summary>
        /// <param name="registerInfo">The register information.</param>
        /// <returns>
        /// <c>true</c> if the specified register information is valid; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsRegisterInfoValid(IPlatformRegisterInfo registerInfo)
        {
            if (registerInfo == null)
            {
                return false;
            }

            // ClusterPlatformType is already a string, so the comparison is ordinal and
            // case-sensitive.
            if (!this.ClusterPlatformType.ToString().Equals(registerInfo.PlatformType))
            {
                return false;
            }

            if (registerInfo.Children == null || registerInfo.Children.Count() < 1)
            {
                return false;
            }

            if (registerInfo.Children.Any(x => x == null))
            {
                return false;
            }

            // Uses the same searchable-identifier rule that RegisterPlatforms uses to drop
            // children from its copies.
            if (registerInfo.Children.Any(x => string.IsNullOrEmpty(x.IPAddress)
                                                && string.IsNullOrEmpty(x.MACAddress)
                                                && string.IsNullOrEmpty(x.BoardName)
                                                && string.IsNullOrEmpty(x.AliasName)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the specified feature manager.
        /// </summary>
        /// <param name="featureManager">The feature manager.</param>
        /// <param name="configuration">The configuration.</param>
        /// <returns><code>true</code> if the plugin was created successfully.</returns>
        public override bool Create(object featureManager, object configuration)
        {
            // The settings fields are filled only when base creation succeeds; on failure they
            // stay null.
            bool created = base.Create(featureManager, configuration);
            if (created)
            {   
                this.pmSettings = FeatureManager.GetFeature((PlatformManagementConstants.PlatformManagementSettingsProvider)) as IPlatformManagementSettingsInternal;
                this.settingsProvider = FeatureManager as IProductSettingsProviderInternal;
            }

            return created;
        }

        /// <summary>
        /// Refreshes the interface connection.
        /// </summary>
        /// <param name="resetDriver">if set to <c>true</c> [reset driver].</param>
        /// <param name="connectionTypes">The connection types.</param>
        public override void RefreshInterfaceConnection(bool resetDriver, IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            // Pending connect subscriptions are dropped before the base refresh, so waiting
            // clusters are not registered by event until a new seek subscribes them again.
            foreach (var lazyRecentPlatformInfo in this.platfomsToRegisterViaEvent)
            {
                Platform.UnregisterOnPlatformConnected(lazyRecentPlatformInfo.Value, RegisterLazyRecentPlatform);
            }

            this.platfomsToRegisterViaEvent.Clear();

            base.RefreshInterfaceConnection(resetDriver, connectionTypes);
        }

        /// <summary>
        /// Creates the platform object.
        /// </summary>
        /// <param name="regInfo">The register information.</param>
        /// <param name="usedNames">The used names.</param>
        /// <param name="updateRecent">if set to <c>true</c> [update recent].</param>
        /// <returns>
        /// The platform object.
        /// </returns>
        protected override IPlatformObject CreatePlatformObject(IPlatformRegisterInfo regInfo, IList usedNames, bool updateRecent)
        {
            // Off the STA thread the same method is called again through the invoker, found by
            // name, so the creation below runs on the invoker's thread.
            if (this.staInvoker.InvokeRequired)
            {
                STACallWrapper<IPlatformObject, IPlatformRegisterInfo, IList, bool> function = (STACallWrapper<IPlatformObject, IPlatformRegisterInfo, IList, bool>)Delegate.CreateDelegate(typeof(STACallWrapper<IPlatformObject, IPlatformRegisterInfo, IList, bool>), this, "CreatePlatformObject");

                return this.staInvoker.Call(function, regInfo, usedNames, updateRecent);
            }
            else
            {
                IPlatformObject platformObject = null;
                // Unique names are set before creation so the object is created under its final
                // name; this also clears FromRecentHW from the cluster and its members.
                this.SetRegisterInfoUniqueNames(regInfo, usedNames);

                // Null unless a DeviceHandle was stored and the synchronizer accepted it.
                IPlatformCreationInfo platformCreationInfo = this.GetPlatformCreationInfo(regInfo);
                if (platformCreationInfo != null)
                {
                    platformObject = (this.PlatformObjectManager as IPlatformObjectAccessInternal).CreateNamedPlatform(this.ProvidedPlatformType, platformCreationInfo, regInfo.Name);

                    if (platformObject != null)
                    {
                        IPlatformRegister platform = platformObject as IPlatformRegister;
                        if (platform != null)
                        {
                            // A one-member cluster without a board name passes the board name
                            // reported by the created object to its only member.
                            if ((regInfo != null) && (string.IsNullOrEmpty(regInfo.BoardName)))
                            {
                                IPlatformInformation platformInfo = platformObject as IPlatformInformation;

                                if ((platformInfo != null) && (platformInfo.HasPlatformInformation(PlatformInformation.BoardName))
                                    && (regInfo.Children != null) && (regInfo.Children.Count() == 1))
                                {
                                    IPlatformRegisterInfo fcMember = regInfo.Children.FirstOrDefault();
                                    if (fcMember != null)
                                    {
                                        fcMember.BoardName = (platformInfo.GetPlatformInformation(PlatformInformation.BoardName)).ToString();
                                    }
                                }
                            }
                            // The object is registered before AddToRegisterInfoServer stores the
                            // info.
                            platform.Register(regInfo);
                        }
                        // The info is stored even when the object does not implement
                        // IPlatformRegister.
                        this.AddToRegisterInfoServer(regInfo, updateRecent);
                    }
                }
                return platformObject;
            }
        }

        /// <summary>
        /// Names the cluster from DefaultPlatformName and each member from
        /// DefaultProcessingUnitName against the same used-names list. DsNumber is set just before
        /// each member is named, so during that call it holds that member's DSNumber.
        /// </summary>
        private void SetRegisterInfoUniqueNames(IPlatformRegisterInfo regInfo, IList usedNames)
        {
            this.SetRegisterInfoUniqueName(regInfo, usedNames, this.DefaultPlatformName);
            regInfo.Configuration.Remove(FromRecentHW);

            foreach (IPlatformRegisterInfo member in regInfo.Children)
            {
                this.DsNumber = member.DSNumber;
                this.SetRegisterInfoUniqueName(member, usedNames, this.DefaultProcessingUnitName);
                member.Configuration.Remove(FromRecentHW);
            }
        }

        /// <summary>
        /// Reports every name problem as a message and returns false if any was found; it does not
        /// stop at the first error.
        /// </summary>
        private bool CheckCustomNames(IPlatformRegisterInfo regInfo, IList usedNames)
        {
            bool valid = true;

            //check for ambiguous
            List<string> allNames = new List<string>();
            allNames.Add(regInfo.Name);
            foreach (IPlatformRegisterInfo puRegInfo in regInfo.Children)
            {
                allNames.Add(puRegInfo.Name);
            }
            // Counts non-empty names across the cluster and its members, case-sensitively. For
            // example, cluster "X" with members "X" and "Y" reports "X" as ambiguous.
            IDictionary<string, int> groups = allNames.Where(name => !string.IsNullOrEmpty(name))
                                        .GroupBy(item => item)
                                        .ToDictionary(x => x.Key, x => x.Count());

            if (groups.Any(item => !string.IsNullOrEmpty(item.Key) && (item.Value > 1)))
            {
                string duplicate = string.Empty;
                foreach (var item in groups.Where(item => !string.IsNullOrEmpty(item.Key) && (item.Value > 1)))
                {
                    duplicate = string.IsNullOrEmpty(duplicate) ? item.Key : duplicate + ", " + item.Key;
                }

                this.MessageWrapper.SubmitAndForget(new ErrorAmbiguousNamesFound(duplicate));
                valid = false;
            }

            IPlatformRegisterInfo equalMatchingPlatform = this.GetEqualRecentClusterPlatform(regInfo);
            //when recentHardware already contains equal values
            if (equalMatchingPlatform != null)
            {
                //if defined name is not equal and the name is already in use
                if (!string.IsNullOrEmpty(regInfo.Name) && (regInfo.Name != equalMatchingPlatform.Name) && usedNames.Contains(regInfo.Name))
                {
                    this.MessageWrapper.SubmitAndForget(new ErrorNameAlreadyInUse(regInfo.Name));
                    valid = false;
                }

                foreach (var puInfo in regInfo.Children)
                {
                    if (!string.IsNullOrEmpty(puInfo.Name))
                    {
                        // Against an equal recent cluster, a named member must equal the name of
                        // the recent member at the same IP; a member without a recent counterpart
                        // is compared with the empty string and fails.
                        IPlatformRegisterInfo recentPU = equalMatchingPlatform.Children.Where(x => x.IPAddress == puInfo.IPAddress).FirstOrDefault();
                        var recentPUName = (recentPU == null) ? string.Empty : recentPU.Name;

                        if (recentPUName != puInfo.Name)
                        {
                            // The message names the first non-empty identifier of MAC, alias and
                            // board name; with only an IP the shorter message is used.
                            string recentInfoType = string.Empty;
                            if (!string.IsNullOrEmpty(puInfo.MACAddress))
                            {
                                recentInfoType = "MAC address";
                            }
                            else if (!string.IsNullOrEmpty(puInfo.AliasName))
                            {
                                recentInfoType = "alias name";
                            }
                            else if (!string.IsNullOrEmpty(puInfo.BoardName))
                            {
                                recentInfoType = "board name";
                            }

                            if (usedNames.Contains(puInfo.Name))
                            {
                                this.MessageWrapper.SubmitAndForget(new ErrorNameAlreadyInUse(puInfo.Name));
                            }

                            if (string.IsNullOrEmpty(recentInfoType))
                            {
                                this.MessageWrapper.SubmitAndForget(new ErrorTargetMemberAlreadyInRecentHardware(recentPUName, puInfo.IPAddress));
                            }
                            else
                            {
                                this.MessageWrapper.SubmitAndForget(new ErrorTargetMemberAlreadyInRecentHardware2(recentPUName, puInfo.IPAddress, recentInfoType));
                            }
                            valid = false;
                        }
                    }
                }
            }
            else   //no equal platform in recent hardware
            {
                //board names of procesisng units can't be validated yet -> need IP Address
                //ip/aliasName/macAddress be found by using dSRemote scan

                //if defined name is already in use
                if (!string.IsNullOrEmpty(regInfo.Name) && usedNames.Contains(regInfo.Name))
                {
                    this.MessageWrapper.SubmitAndForget(new ErrorNameAlreadyInUse(regInfo.Name));
                    valid = false;
                }

                foreach (var puInfo in regInfo.Children)
                {
                    if (!string.IsNullOrEmpty(puInfo.Name))
                    {
                        // With no equal recent cluster, a named member is looked up by name among
                        // recent units of the provided type.
                        IEnumerable<IPlatformRegisterInfo> recentPUs = RegisterInfoServer.RecentHardware.GetItems(new List<PlatformType> { this.ProvidedPlatformType }, true);
                        IPlatformRegisterInfo recentInfo = recentPUs.Where(x => x.Name == puInfo.Name).FirstOrDefault();
                        if (recentInfo != null)
                        {
                            string recentIp = recentInfo.IPAddress;
                            string newInfo = string.Empty;
                            // The identifier compared with the recent unit follows the order IP,
                            // MAC, alias, board name; a MAC is compared with the recent MAC, the
                            // others with the recent IP, all ignoring case.
                            if (!string.IsNullOrEmpty(puInfo.IPAddress))
                            {
                                newInfo = puInfo.IPAddress;
                            }
                            else if (!string.IsNullOrEmpty(puInfo.MACAddress))
                            {
                                newInfo = puInfo.MACAddress;
                                recentIp = recentInfo.MACAddress;
                            }
                            else if (!string.IsNullOrEmpty(puInfo.AliasName))
                            {
                                newInfo = this.GetIpAddressForAliasName(puInfo.AliasName);
                            }
                            else if (!string.IsNullOrEmpty(puInfo.BoardName))
                            {
                                newInfo = this.GetIpAddressForSearchParameter(puInfo.BoardName, Platform.SearchPattern.BoardName);
                            }

                            // An alias that cannot be resolved makes newInfo null, which does not
                            // match the stored device.
                            if (newInfo?.ToLower() != recentIp?.ToLower())
                            {
                                this.MessageWrapper.SubmitAndForget(new ErrorNameAlreadyInUse(puInfo.Name));
                                valid = false;
                            }
                        }
                        else
                        {
                            //check if name is already in use
                            string recentInfoType = string.Empty;
                            // The name is not held by a recent unit, but it may still clash with
                            // usedNames, and the member's identifier must not already belong to
                            // another recent unit.
                            if (usedNames.Contains(puInfo.Name))
                            {
                                this.MessageWrapper.SubmitAndForget(new ErrorNameAlreadyInUse(puInfo.Name));
                                valid = false;
                            }

                            //check if comparable object is already known -> find it and get name;
                            if (!string.IsNullOrEmpty(puInfo.MACAddress))
                            {
                                recentInfoType = "MAC address";
                                recentInfo = recentPUs.Where(x => x.MACAddress == puInfo.MACAddress).FirstOrDefault();
                            }
                            else if (!string.IsNullOrEmpty(puInfo.AliasName))
                            {
                                recentInfoType = "alias name";
                                string ip = this.GetIpAddressForAliasName(puInfo.AliasName);
                                recentInfo = recentPUs.Where(x => x.IPAddress == ip).FirstOrDefault();
                            }
                            else if (!string.IsNullOrEmpty(puInfo.BoardName))
                            {
                                recentInfoType = "board name";
                                string ip = this.GetIpAddressForSearchParameter(puInfo.BoardName, Platform.SearchPattern.BoardName);
                                recentInfo = recentPUs.Where(x => x.IPAddress == ip).FirstOrDefault();
                            }
                            else if (!string.IsNullOrEmpty(puInfo.IPAddress))
                            {
                                recentInfo = recentPUs.Where(x => x.IPAddress == puInfo.IPAddress).FirstOrDefault();
                            }

                            // Any recent unit found by identifier means the device is already
                            // known under another name, so validation fails.
                            if (recentInfo != null)
                            {
                                if (string.IsNullOrEmpty(recentInfoType))
                                {
                                    this.MessageWrapper.SubmitAndForget(new ErrorTargetMemberAlreadyInRecentHardware(recentInfo.Name, puInfo.IPAddress));
                                }
                                else
                                {
                                    this.MessageWrapper.SubmitAndForget(new ErrorTargetMemberAlreadyInRecentHardware2(recentInfo.Name, puInfo.IPAddress, recentInfoType));
                                }
                                valid = false;
                            }
                        }
                    }
                }
            }
            return valid;
        }
        #endregion
    }
}
