namespace torneTec.PlatformManagement.PlatformSeekers
{
    using torneTec.Common.Automation;
    using torneTec.Common.Foundation.Misc;
    using torneTec.Common.MessageHandler.MessageWrapper;
    using torneTec.InterfaceDefinitions.PlatformManagement;
    using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
    using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
    using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
    using torneTec.PlatformManagement.Automation;
    using torneTec.PlatformManagement.Foundation;
    using torneTec.PlatformManagement.Foundation.Utils;
    using torneTec.PlatformManagement.PlatformObjects;
    using torneTec.PlatformManagement.Operations;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using torneTec.Common.Foundation.BasicDataStructures;
    using torneTec.PlatformManagement.PlatformSeekers.Messages;
    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

    /// <summary>
    /// Base class for all platform seeker types.
    /// </summary>
    public abstract class BasePlatformSeeker : DisposableClass, IPlatformSeeker, ISeekerEvents, IPlatformSeekerInternal
    {
        #region Fields

        /// <summary>
        /// The feature manager is the context for platform seeking in the torneTec product
        /// </summary>
        private IFeatureManager featureManager;

        /// <summary>
        /// Custom configuration for the platform seeker
        /// </summary>
        private string configuration;

        /// <summary>
        /// Indicates if the platform seeker is active.
        /// </summary>
        private bool active;

        /// <summary>
        /// Type description of the platform seeker.
        /// </summary>
        private string typeDescription;

        private IPlatformObjectManager2 pom;

        private MessageWrapper messageWrapper;

        /// <summary>
        /// The platform type this seeker is responsible for
        /// </summary>
        protected PlatformType platformType;

        #endregion

        #region enums

        /// <summary>
        /// Driver types of the platform seekers.
        /// </summary>
        protected enum Driver
        {
            /// <summary>
            /// Data-Acquisition-Driver for torneTec plug-in BoardS (PowerDSP, PowerPC, etc.)
            /// </summary>
            DSP = 1,
            HIM = 2
        }

        #endregion

        #region delegate definition

        #region PlatformsRefreshed

        /// <summary>
        /// Occurs if the platform seeker has refreshed the platforms.
        /// </summary>
        /// <remarks>
        /// The event is occured by the <see cref="RefreshPlatforms"/> method as last method call.
        /// </remarks>
        public event EventHandler<EventArgs> PlatformsRefreshed;

        #endregion

        #region PlatformsRefreshing

        /// <summary>
        /// Occurs if the platform seeker is refreshing the platforms.
        /// </summary>
        /// <remarks>
        /// The event is occured by the <see cref="RefreshPlatforms"/> method as first method call.
        /// </remarks>
        public event EventHandler<EventArgs> PlatformsRefreshing;

        #endregion

        #region PlatformRegistered

        /// <summary>
        /// Event notifies the platform seeker that the <see cref="IPlatformObject"/> is registered.
        /// </summary>
        /// <remarks>
        /// Some seeker implementations need to get a notification if the user programatically selected the 
        /// platform register info and registered a <see cref="IPlatformObject"/> in the <see cref="IPlatformObjectManager"/>.
        /// </remarks>
        public event EventHandler<PlatformRegisteredEventArgs> PlatformRegistered;

        #endregion

        #endregion

        #region protected properties for derived classes


        /// <summary>
        /// Gets the active property.
        /// </summary>
        /// <value>The <see cref="IPlatformSeeker"/> implementations relies on this property.</value>
        protected bool ActiveInternal
        {
            get { return active; }
        }


        /// <summary>
        /// Gets the flag to enable seeking for recent platforms.
        /// </summary>
        /// <value>The <see cref="IPlatformSeeker"/> implementation relies on this property.</value>
        protected bool SeekRecentPlatformsInternal
        {
            get { return seekRecentPlatforms; }
        }

        #endregion

        #region private variables

        // indicates the initial priority of the seeker to reorganize the seekers with similar functionality
        private int priority = 10;
        /// <summary>
        /// Both seeks are enabled by default. A configuration element with the value 0 switches
        /// them off.
        /// </summary>
        private bool seekAvailablePlatforms = true;
        private bool seekRecentPlatforms = true;

        #endregion

        #region seek methods in derived classes

        /// <summary>
        /// Gets the creation info for the platform object of the given register info.
        /// </summary>
        /// <param name="regInfo">The platform register info.</param>
        /// <returns>The creation info for the platform object.</returns>
        protected abstract IPlatformCreationInfo GetPlatformCreationInfo(IPlatformRegisterInfo regInfo);

        /// <summary>
        /// Seeks in the all avaiable hardware for platforms this seeker is responsible for.
        /// </summary>
        /// <returns>flag, if the seek handling is successful.</returns>
        /// <remarks>
        /// For each detected platform the a platform register info 
        /// is added to this seeker. If the platform already has a corresponding register
        /// info, this info is updated.
        /// <para/>
        /// Is called by Activate () method if this seeker has no configuration.
        /// </remarks> 
        protected abstract bool SeekAvailablePlatforms(IEnumerable<InterfaceConnectionType> connectionTypes);

        /// <summary>
        /// Initial seek for recent platforms of this seeker.
        /// </summary>
        /// <returns>Flag, if the seek handling is successful.</returns>
        /// <remarks>
        /// For each detected platform the a platform register info 
        /// is added to this seeker. If the platform already has a corresponding register
        /// info, this info is updated.
        /// <para/>
        /// Is called by Activate () method if this seeker has no configuration.
        /// </remarks>      
        protected abstract bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes);

        /// <summary>
        /// Handles the register requests for the collection of plaform 
        /// register infos of the given board name and port address.
        /// </summary>
        /// <param name="platformRegInfo">The platform register infos to be registered by the platform seeker.
        /// A platform registration is a explicit user task to connect (the name of the PO object binds to the project/build archive reflecting this HW) the PO 
        /// with the connected HW. A new or found <see cref="IPlatformRegisterInfo"/> shall run through this registration methode.
        /// In the desktop architecture RTP and VEOS platforms the registration is called for the automatically found platforms.
        /// </param>
        /// <returns>Returns a list of already registered platform register infos or null.</returns>
        protected abstract IEnumerable<IPlatformRegisterInfo> RegisterPlatformsInternal(IEnumerable<IPlatformRegisterInfo> platformRegInfo);

        /// <summary>
        /// Resets the device driver of a given connection type.
        /// </summary>
        /// <param name="connectionType">The connection type, where the device driver should be resetted.</param>
        /// <remarks>
        /// If the platform seeker is configured to over true interfaces (DACS)
        /// the method calls automatically the Closess and LoadDeviceDriver methods.
        /// </remarks>
        public abstract void ResetDeviceDriver(InterfaceConnectionType connectionType);

        /// <summary>
        /// Creates a equality comparer for platform register infos by assignment mode
        /// </summary>
        /// <param name="mode">The assignment mode</param>
        /// <returns>the equality comparer</returns>
        /// <remarks>
        /// The method is implemented in derived classes, which provide own interfaces 
        /// with special equality implementations (for example the Automation Desk HW seeker that has a own PRI and different comparer implementations)
        /// for the different modes.
        /// </remarks>
        protected abstract IEqualityComparer<IPlatformRegisterInfo> CreateRegisterInfoComparer(AssignmentMode mode);

        /// <summary>
        /// Create a new register info for the specified assignment info.
        /// </summary>
        /// <param name="assignment">Assignment for that the platform register info should be created.</param>
        /// <returns>Returnes the created platform register info.</returns>
        protected abstract IPlatformRegisterInfo CreateRegisterInfoForAssignment(IAssignmentInfo assignment);

        #endregion

        #region methods from IPlatformSeeker

        /// <summary>
        /// Activates the platform seeker and initializes the seeker with all available 
        /// platforms.
        /// </summary>
        /// <returns>Flag, if the call is successful</returns>
        /// <remarks>This implementation handles the seek action if the configuration of 
        /// the seeker is not defined.</remarks>
        protected virtual bool Activate()
        {
            // A seeker that is already active does no seeking again and reports success.
            if (this.active)
            {
                return true;
            }

            bool erg = true;
            try
            {
                // An auto-implemented bool starts as false, so unless startup seeking is enabled,
                // Activate reports success without scanning anything.
                if (EnableStartupSeeking)
                {
                    List<InterfaceConnectionType> connectionTypes = new List<InterfaceConnectionType>();
                    // NotDefined is always scanned. All is added only when an initial full scan is
                    // requested.
                    connectionTypes.Add(InterfaceConnectionType.NotDefined);
                    if (InitialFullScan)
                    {
                        connectionTypes.Add(InterfaceConnectionType.All);
                    }

                    if (this.seekAvailablePlatforms)
                    {
                        erg = SeekAvailablePlatformsWithTransaction(connectionTypes);
                    }

                    if (this.seekRecentPlatforms)
                    {
                        erg &= SeekRecentPlatformsWithTransaction(connectionTypes);
                    }                                          
                    
                }
            }
            catch (Exception)
            {
                erg = false;
            }

            return erg;
        }

        /// <summary>
        /// Deactivates the platform seeker and resets the platforms.
        /// </summary>
        protected virtual void Deactivate()
        {
        }

        /// <summary>
        /// Seeks the platforms of the seeker within an
        /// transaction see <see cref="ITransactionState.RequestTransaction"/>.
        /// </summary>
        /// <param name="connectionTypes">The connection type</param>
        /// <returns>Returns a flag if the method call is successful</returns>
        protected bool SeekAvailablePlatformsWithTransaction(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            bool erg = true;
            using (TransactionHelperAdvanced transaction = new TransactionHelperAdvanced(
                   this.featureManager as ITransactionState,
                   TransactionType.TransactionNormal,
                   this.messageWrapper,
                   true))
            {
                // If the transaction cannot be started, the seek is skipped and the method still
                // returns true.
                if (transaction.StartTransaction())
                {
                    erg = SeekAvailablePlatforms(connectionTypes);
                }
            }

            return erg;
        }

        /// <summary>
        /// Seeks the platforms of the seeker within an
        /// transaction see <see cref="ITransactionState.RequestTransaction"/>.
        /// </summary>
        /// <param name="connectionTypes">The connection type</param>
        /// <returns>Returns a flag if the method call is successful</returns>
        protected bool SeekRecentPlatformsWithTransaction(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            bool erg = true;
            using (TransactionHelperAdvanced transaction = new TransactionHelperAdvanced(
                    this.featureManager as ITransactionState,
                    TransactionType.TransactionNormal,
                    this.messageWrapper,
                    true))
            {
                // If the transaction cannot be started, the seek is skipped and the method still
                // returns true.
                if (transaction.StartTransaction())
                {
                    erg = SeekRecentPlatforms(connectionTypes);
                }
            }

            return erg;
        }

        /// <summary>
        /// Seeks the platforms with the given connection type.
        /// </summary>
        /// <param name="connectionTypes">The connection types to be scanned.</param>
        /// <param name="useTransaction">A flag indicating whether to request a tansaction or not.</param>
        /// <returns>flag, if the execution is successful.</returns>
        /// <remarks>
        /// The call is forwarded to the implementations of
        /// <see cref="SeekAvailablePlatforms"/> and <see cref="SeekRecentPlatforms"/>.
        /// If both methods returns <see langword="true"/> the method call is
        /// successful.
        /// </remarks>
        public bool SeekPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes, bool useTransaction)
        {
            bool erg = false;
            // An inactive seeker does no seeking and returns false.
            if (this.PoActive)
            {
                erg = true;
                List<InterfaceConnectionType> connections = new List<InterfaceConnectionType>();
                // A null collection selects the same default set as Activate. A non-null but empty
                // collection is passed on unchanged.
                if (connectionTypes == null)
                {
                    connections.Add(InterfaceConnectionType.NotDefined);
                    if (this.InitialFullScan)
                    {
                        connections.Add(InterfaceConnectionType.All);
                    }
                }
                else
                {
                    connections.AddRange(connectionTypes);
                }

                // With a transaction, each seek runs in its own transaction. Without one, the
                // seeks are called directly. In both cases any exception results in false.
                if (useTransaction)
                {
                    try
                    {
                        if (this.seekAvailablePlatforms)
                        {
                            erg = SeekAvailablePlatformsWithTransaction(connections);
                        }
                        if (this.seekRecentPlatforms)
                        {
                            erg &= SeekRecentPlatformsWithTransaction(connections);
                        }
                    }
                    catch (Exception)
                    {
                        erg = false;
                    }
                }
                else
                {
                    try
                    {
                        if (this.seekAvailablePlatforms)
                        {
                            erg = SeekAvailablePlatforms(connections);
                        }

                        if (this.seekRecentPlatforms)
                        {
                            erg &= SeekRecentPlatforms(connections);
                        }
                    }
                    catch (Exception)
                    {
                        erg = false;
                    }
                }
            }


            return erg;
        }

        /// <summary>
        /// Sets the configuartion of the platform seeker.
        /// </summary>
        /// <param name="configuration">the configuration or null.</param>
        public virtual bool Create(object featureManager, object configuration)
        {
            // An object that does not implement IFeatureManager leaves featureManager null, and
            // the transaction helpers then receive null as their transaction state.
            this.featureManager = featureManager as IFeatureManager;
            // Only a feature manager that provides product settings can pass a dictionary. Its
            // "CreationInfo" entry becomes the Configuration string, and its "Configuration" entry
            // is parsed by ReadConfiguration.
            if (featureManager is IProductSettingsProviderInternal)
            {
                var config = configuration as Dictionary<string, object>;
                if (config != null)
                {
                    object value;
                    if (config.TryGetValue("CreationInfo", out value))
                    {
                        this.configuration = value as string;
                    }
                    if (config.TryGetValue("Configuration", out value))
                    {
                        ReadConfiguration(value);  
                    }
                }
                else
                {
                    // A configuration that is not a string leaves the Configuration property null
                    // here.
                    this.configuration = configuration as string;
                }
            }

            // This runs in every case. It only affects the seeker when configuration is itself an
            // XmlElement.
            ReadConfiguration(configuration);  
            return true;
        }

        /// <summary>
        /// Verifies the configuration of the platform seeker.
        /// </summary>
        /// <returns>Returns the errorstate of the broken configuration.</returns>
        /// <remarks>The verification occures after the Create (string) call</remarks>
        public virtual ErrorStates VerifyConfiguration()
        {
            return ErrorStates.NO_ERROR;
        }

        /// <summary>
        /// Gets the provided type of platforms by this seeker.
        /// </summary>
        /// <value>The provided platform type.</value>
        public PlatformType ProvidedPlatformType
        {
            get
            {
                return this.platformType;
            }
        }

        /// <summary>
        /// Gets or sets the flag, if the platform seeker is active.
        /// </summary>
        public bool PoActive
        {
            get
            {
                return this.active;
            }
            set
            {
                // Switching on runs Activate, and the seeker is active only when it succeeds.
                // Switching off runs Deactivate.
                if (value)
                {
                    this.active = Activate();
                }
                else
                {
                    Deactivate();
                    this.active = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the type description of the platform seeker.
        /// </summary>
        public string PoDisplayName
        {
            get
            {
                return this.typeDescription;
            }
            set
            {
                this.typeDescription = value;
            }
        }

        /// <summary>
        /// Gets the name of the experiment this platform seeker belongs to.
        /// </summary>
        public string PoExperimentName { get; set; }

        /// <summary>
        /// Gets the internal interfaces of the platform seeker, that
        /// can  be used be other platform objects to access platform
        /// specific operations.
        /// </summary>
        /// <value>The reference to this platform seeker.</value>
        public object PoInternalInterfaces
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Accesses the PO name.
        /// </summary>
        public string PoName { get; set; }

        /// <summary>
        /// Gets an XML string with configuration data
        /// from the current platform seeker for archiving.
        /// </summary>
        public string Configuration
        {
            get { return this.configuration; }
        }

        /// <summary>
        /// Enables or disables the startup seeking.
        /// </summary>
        public bool EnableStartupSeeking { get; set; }


        /// <summary>
        /// Gets or sets the flag to run an initial full scan
        /// </summary>
        public bool InitialFullScan { get; set; }

        /// <summary>
        /// Applies the given assignment on a given platform.
        /// </summary>
        /// <param name="stream">Stream with the assignment info.</param>
        /// <param name="platform">The platform to apply the assignment info.</param>
        /// <returns>
        /// Returns the assigned platform or <see langword="null"/>.
        /// </returns>
        /// <remarks>
        /// This method is called by a assignment manager.
        /// </remarks>
        public virtual IPlatformObject ApplyPlatformAssignment(object stream, IPlatformObject platform)
        {
            if (platform == null)
            {
                throw new System.ArgumentNullException("platform");
            }

            IPlatformObject appliedPlatform = null;
            IAssignmentInfo assignmentInfoFromSource = null;

            // With a null stream, no assignment info is read from a source.
            if (stream != null)
            {
                assignmentInfoFromSource = this.PlatformObjectManager.AssignmentManager.CreateAssignmentInfoFromSource(this.ProvidedPlatformType, stream);
            }

            // The assignment is applied inside a BuildProject transaction. If that transaction
            // cannot be started, nothing is applied and null is returned.
            using (var transaction = new TransactionHelper(
               this.featureManager as ITransactionState,
               TransactionType.BuildProject))
            {
                if (transaction.StartTransaction())
                {
                    appliedPlatform = ApplyPlatformAssignment(assignmentInfoFromSource, platform);
                }
            }

            return appliedPlatform;
        }

        /// <summary>
        /// Applies the given assignment on a given platform.
        /// </summary>
        /// <param name="oldAssignmentInfo">The assignment of the platform.</param>
        /// <param name="platform">The platform to apply the assignment info.</param>
        /// <returns>
        /// Returns a the assigned platform or <see langword="null"/> if the platform is not
        /// existent.
        /// </returns>
        /// <remarks>
        /// This method is called by a assignment manager or configuration factory.
        /// </remarks>
        protected virtual IPlatformObject ApplyPlatformAssignment(IAssignmentInfo oldAssignmentInfo, IPlatformObject platform)
        {
            IPlatformObject assigned = null;
            IPlatformAssignment2 platformAssignment = platform as IPlatformAssignment2;
            var regInfoToAssign = PlatformRegisterInfo.Create(platformAssignment.AssignmentInfo);

            // An assignment whose mode lacks its required data is refused here. ValidateAssignment
            // has already submitted the error message.
            if (!ValidateAssignment(platformAssignment.AssignmentInfo.Mode, regInfoToAssign))
            {
                return null;
            }

            var comparer = CreateRegisterInfoComparer(platformAssignment.AssignmentInfo.Mode);

            // Where is deferred. The Count check and each Any call inside the predicate below
            // re-run the comparer over all registered infos.
            IEnumerable<IPlatformRegisterInfo> matchingPlatformInfos = this.RegisterInfoServer.RegisteredPlatforms.Where(x => comparer.Equals(x, regInfoToAssign));

            if (matchingPlatformInfos != null && matchingPlatformInfos.Count() > 0)
            {
                // A matching register info is linked to a platform object only by exact,
                // case-sensitive name equality. The object must also be assignable in this feature
                // manager, and the first hit wins.
                assigned = this.PlatformObjectManager.GetRegisteredPlatforms(po => matchingPlatformInfos.Any(x =>
                {  
                    return string.Equals(x.Name, po.PoName) && AssignmentHelper.IsAssignablePlatform(po, this.FeatureManager); 
                })).FirstOrDefault();
            }

            // Fallback used when no existing platform fits and the mode asks for an assignment: a
            // register info is built from the assignment and registered inside its own
            // transaction.
            if (assigned == null && platformAssignment.AssignmentInfo.Mode != AssignmentMode.NoAssignment)
            {
                var regInfo = CreateRegisterInfoForAssignment(platformAssignment.AssignmentInfo);
                if (regInfo != null)
                {
                    using (var transactionHelper = new TransactionHelper(
                                  this.featureManager as ITransactionState,
                                  TransactionType.TransactionNormal))
                    {
                        if (transactionHelper.RequestTransaction(new EmptyEnumerable<string>()))
                        {
                            if (transactionHelper.StartTransaction())
                            {
                                var platformObjects = this.RegisterPlatforms(new IPlatformRegisterInfo[] { regInfo });

                                if (platformObjects != null)
                                {
                                    // RegisterPlatforms can return other platforms too, so the
                                    // result is filtered again with the same mode comparer. Every
                                    // returned object must implement IPlatformRegister, or the
                                    // cast throws InvalidCastException.
                                    platformObjects = from po in platformObjects where comparer.Equals(((IPlatformRegister)po).RegisterInfo, regInfoToAssign) select po;
                                    if (platformObjects != null)
                                    {

                                        assigned = platformObjects.FirstOrDefault();
                                        if (assigned != null)
                                        {
                                            // The transaction is finished with the assigned
                                            // platform's name. If none of the new objects matched,
                                            // it is cancelled.
                                            transactionHelper.FinishTransaction(new string[] { assigned.PoName }, null);
                                        }
                                        else
                                        {
                                            transactionHelper.CancelTransaction();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (assigned != null)
            {
                // Only a platform that was found or created is set as assigned. On null the
                // platform's current assignment is left as it is.
                platformAssignment.SetAssignedPlatform(assigned);
            }

            return assigned;
        }

        /// <summary>
        /// Checks if the platform connection of the platforms of this instance
        /// could be refreshed.
        /// </summary>
        /// <param name="connectionTypes">The connection type</param>
        /// <returns>
        /// Returns a flag whether the connections of the platforms could be refreshed (<see langword="true"/>)
        /// or not (<see langword="false"/>). This check is only valid for detected platforms.
        /// </returns>
        /// <remarks>
        /// For the moment we do not check the connection type here. It would take too
        /// much time to open the HW. ConnectionType is passed to enable test
        /// platforms!
        /// </remarks>
        public virtual bool CheckRefreshPlatformConnection(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            // Connection types are not checked here, so the base class always allows a refresh.
            return true;
        }

        /// <summary>
        /// Creates register information for the given platform.
        /// </summary>
        /// <param name="platform">Platform for that the register information should be created.</param>
        /// <returns>Returns the created register info.</returns>
        public virtual IPlatformRegisterInfo CreateRegisterInfo(IPlatformObject platform)
        {
            PlatformRegisterInfo draft = new PlatformRegisterInfo();
            // Only the type and name are always set. The other fields are copied only when the
            // platform reports them.
            draft.PlatformType = platform.ProvidedPlatformType.ToString();
            draft.Name = platform.PoName;
            IPlatformInformation info = platform as IPlatformInformation;
            if (info != null)
            {
                if (info.HasPlatformInformation(PlatformInformation.PortAddress))
                {
                    // These values are unboxed with direct casts, so a platform that reports a
                    // different boxed type makes this method throw InvalidCastException.
                    draft.PortAddress = (int)info.GetPlatformInformation(PlatformInformation.PortAddress);
                }

                if (info.HasPlatformInformation(PlatformInformation.ConnectionType))
                {
                    draft.ConnectionType = (InterfaceConnectionType)info.GetPlatformInformation(PlatformInformation.ConnectionType);
                }

                if (info.HasPlatformInformation(PlatformInformation.IpAddress))
                {
                    draft.IPAddress = (string)info.GetPlatformInformation(PlatformInformation.IpAddress);
                }

                if (info.HasPlatformInformation(PlatformInformation.SerialNumber))
                {
                    // The serial number is reported as a uint and stored as text, for example 1234
                    // becomes "1234".
                    var sn = (uint)info.GetPlatformInformation(PlatformInformation.SerialNumber);
                    draft.SerialNumber = sn.ToString();
                }

                if (info.HasPlatformInformation(PlatformInformation.BoardName))
                {
                    draft.BoardName = (string)info.GetPlatformInformation(PlatformInformation.BoardName);
                }
            }

            return draft;
        }

        /// <summary>
        /// Gets the driver type of the platform seeker.
        /// </summary>
        public virtual int DriverType
        {
            // The base class reports the DSP driver (1). Seekers that use the HIM driver (2) must
            // override this property.
            get { return (int)Driver.DSP; }
        }

        /// <summary>
        /// Refreshes the interface connection of all platforms of this platform seeker.
        /// </summary>
        /// <param name="resetDriver">Flag, if the device driver to HIM driver shall be reset.</param>
        /// <param name="connectionTypes">Types of connections where the platforms should be refreshed.</param>
        /// <remarks>
        /// The connection types enumerator could be:
        /// no type - scans only the user dedicated connections of PFM and do not check if further scanning is necessary.
        /// RTHW - scans only the user dedicated connections of PFM and checks if RTHW has been changed.
        /// All - runs a full scan m and checks if any HW object has been changed.
        /// </remarks>
        public virtual void RefreshInterfaceConnection(bool resetDriver, IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            // Drivers are reset before seeking, once per connection type. When resetDriver is
            // true, connectionTypes must be non-null, or the foreach throws
            // NullReferenceException.
            if (resetDriver)
            {
                foreach (InterfaceConnectionType conType in connectionTypes)
                {
                    this.ResetDeviceDriver(conType); 
                }
            }

            // An inactive seeker can still have its drivers reset, but it does not seek.
            // Exceptions from either seek are swallowed, and the recent seek is skipped if the
            // available seek throws.
            if (active)
            {
                try
                {
                    this.SeekAvailablePlatforms(connectionTypes);
                    this.SeekRecentPlatforms(connectionTypes);
                }
                catch (Exception)
                {
                }
            }
            
        }

        /// <summary>
        /// Refreshes the platforms of this platform seeker.
        /// </summary>
        public virtual void RefreshPlatforms()
        {
            // Nothing happens while the seeker is inactive. A refresh always scans NotDefined and
            // All, whatever InitialFullScan says.
            if (active)
            {
                try
                {
                    // fire event that platforms are changing
                    DynamicDelegateInvoker.InvokeEvent(this.PlatformsRefreshing, this, new EventArgs());

                    List<InterfaceConnectionType> connectionTypes = new List<InterfaceConnectionType>();
                    connectionTypes.Add(InterfaceConnectionType.NotDefined);
                    connectionTypes.Add(InterfaceConnectionType.All);

                    this.SeekAvailablePlatforms(connectionTypes);
                    // If either seek throws, the exception is swallowed and PlatformsRefreshed is
                    // still raised, so listeners see PlatformsRefreshing matched by
                    // PlatformsRefreshed.
                    this.SeekRecentPlatforms(connectionTypes);

                    // fire event that platforms are changed
                    DynamicDelegateInvoker.InvokeEvent(this.PlatformsRefreshed, this, new EventArgs());
                }
                catch (Exception)
                {
                    DynamicDelegateInvoker.InvokeEvent(this.PlatformsRefreshed, this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets the platform register information for this type of platforms.
        /// </summary>
        public virtual IPlatformRegisterInfo RegisterInfo
        {
            get
            {
                if (this.IsRegisterable)
                {
                    // Each access returns a new info that carries only the platform type. The
                    // property returns null when the seeker is not registerable.
                    IPlatformRegisterInfo info = new PlatformRegisterInfo { PlatformType = this.ProvidedPlatformType.ToString() };
                    return info;
                }
                return null;
            }
        }

        /// <summary>
        /// Seeks platforms for assignment.
        /// </summary>
        /// <param name="stream">The stream supports SeekablePlatformAssignmentStream and contains the serialization containing <see cref="IAssignmentInfo"/></param>
        /// <returns>The assignable platform or <see langword="null"/>.</returns>
        public virtual IPlatformObject SeekAssignablePlatform(object stream)
        {
            IPlatformObject assigned = null;
            IAssignmentInfo assignmentInfoFromSource = null;

            // With a null stream the result is null. This only looks up existing registered
            // platforms: unlike ApplyPlatformAssignment, it neither validates the mode nor
            // registers new hardware.
            if (stream != null)
            {
                assignmentInfoFromSource = this.PlatformObjectManager.AssignmentManager.CreateAssignmentInfoFromSource(this.ProvidedPlatformType, stream);

                var regInfoToAssign = PlatformRegisterInfo.Create(assignmentInfoFromSource);

                var comparer = CreateRegisterInfoComparer(assignmentInfoFromSource.Mode);

                IEnumerable<IPlatformRegisterInfo> matchingPlatformInfos = 
                    this.RegisterInfoServer.RegisteredPlatforms.Where(x => comparer.Equals(x, regInfoToAssign));

                if (matchingPlatformInfos != null && matchingPlatformInfos.Count() > 0)
                {
                    // This uses the same name-based matching as ApplyPlatformAssignment: exact
                    // name equality plus assignability, and the first hit wins.
                    assigned = this.PlatformObjectManager.GetRegisteredPlatforms(po => matchingPlatformInfos.Any(x =>
                    {
                        return string.Equals(x.Name, po.PoName) && AssignmentHelper.IsAssignablePlatform(po, this.FeatureManager);
                    })).FirstOrDefault();
                }
            }

            return assigned;
        }

        #endregion

        #region IPlatformWizard members
        /// <summary>
        /// A null result means the seeker provides no wizard pages.
        /// </summary>
        public object[] ProvideWizardPages(WizardPurpose purpose, int commandID)
        {
            return null;
        }


        #endregion

        #region methods from base class


        /// <summary>
        /// Creates the platform object for the given register info.
        /// </summary>
        /// <param name="detectedPlatforms">The platform register infos.</param>
        /// <param name="updateRecent">Indicates flag, wether the recent source shall be updated or not.</param>
        /// <returns>
        /// Returns the created platform object.
        /// </returns>
        /// <remarks>
        /// The method returns a default implementation for the creation of a new platform.
        /// For each reg info the method <see cref="CreatePlatformObject"/> is called.
        /// </remarks>
        protected virtual IEnumerable<IPlatformObject> CreatePlatformObjects(IEnumerable<IPlatformRegisterInfo> detectedPlatforms, bool updateRecent)
        {
            List<IPlatformObject> platfomList = new List<IPlatformObject>();
            // This starts with the names of all recent hardware entries. CreatePlatformObject
            // appends each name it assigns, so objects created later in this loop avoid names
            // handed out earlier in it.
            ArrayList names = new ArrayList(this.GetRecentNames(null));

            foreach (IPlatformRegisterInfo regInfo in detectedPlatforms)
            {
                // A null result is skipped, so the returned list can be shorter than
                // detectedPlatforms and is never null.
                IPlatformObject po = CreatePlatformObject(regInfo, names, updateRecent);
                if (po != null)
                {
                    platfomList.Add(po);
                }
            }

            return platfomList;
        }

        /// <summary>
        /// Create the platform object with the given register info.
        /// </summary>
        /// <param name="regInfo">Register info for that the platform object shall be created.</param>
        /// <param name="usedNames">Names that are used inside the target experiment.</param>
        /// <param name="updateRecent">Indicates flag, wether the recent source shall be updated or not.</param>
        /// <returns>
        /// Returns the created platform object.
        /// </returns>
        protected virtual IPlatformObject CreatePlatformObject(IPlatformRegisterInfo regInfo, IList usedNames, bool updateRecent)
        {
            // Creation must run on an STA thread. From any other thread the call is re-dispatched
            // through staInvoker to this same method, which is bound by its name string, so
            // renaming the method or changing its parameters breaks the marshalling.
            if (staInvoker.InvokeRequired)
            {
                var d = (STAInvoker.STACallWrapper<IPlatformObject, IPlatformRegisterInfo, IList, bool>)
                    Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IPlatformObject, IPlatformRegisterInfo, IList, bool>), this, "CreatePlatformObject");

                return this.staInvoker.Call(d, regInfo, usedNames, updateRecent);
            }

            // Naming has to come before the FromRecentHW marker is removed on the next line.
            // SetRegisterInfoUniqueName keeps an existing name only while that key is present, so
            // swapping the two steps would rename every platform taken from recent hardware.
            this.SetRegisterInfoUniqueName(regInfo, usedNames, this.DefaultPlatformName);

            // The marker only matters for naming. It is removed so that the info handed to the
            // platform object and the register info server no longer carries it.
            regInfo.Configuration.Remove(FromRecentHW);

            IPlatformCreationInfo creationInfo = GetPlatformCreationInfo(regInfo);

            IPlatformObject po = (this.PlatformObjectManager as IPlatformObjectAccessInternal).CreateNamedPlatform(this.ProvidedPlatformType, creationInfo, regInfo.Name);

            if (po != null)
            {

                IPlatformRegister register = po as IPlatformRegister;
                if (register != null)
                {
                    // A missing board name is filled in from the created object before Register
                    // and AddToRegisterInfoServer, so both receive the completed info.
                    if (regInfo != null && string.IsNullOrEmpty(regInfo.BoardName))
                    {
                        IPlatformInformation platformInfo = po as IPlatformInformation;
                        if (platformInfo != null && platformInfo.HasPlatformInformation(PlatformInformation.BoardName))
                        {
                            regInfo.BoardName = (platformInfo.GetPlatformInformation(PlatformInformation.BoardName)).ToString();
                        }
                    }
                    register.Register(regInfo);
                }
                // The info goes to the server whenever an object was created, even if that object
                // does not implement IPlatformRegister.
                AddToRegisterInfoServer(regInfo, updateRecent);
            }

            return po;
        }

        /// <summary>
        /// Checks if the register info is already used
        /// </summary>
        /// <param name="platformInfo">The platform register information</param>
        /// <returns>Returns true if the platform register information is already used.</returns>
        protected virtual bool IsAlreadyRegistered(IPlatformRegisterInfo platformInfo)
        {
            // A register info counts as registered if the server comparer matches it against a
            // top-level registered info or against any child of one.
            IPlatformRegisterInfo matchingInfo = this.RegisterInfoServer.RegisteredPlatforms.FirstOrDefault(x => this.RegisterInfoServer.Comparer.Equals(x, platformInfo));
            if (matchingInfo == null)
            {
                matchingInfo = this.RegisterInfoServer
                        .RegisteredPlatforms
                        .Where(x=>x.Children != null && x.Children.Count() > 0 )
                        .FirstOrDefault(x => x.Children.Any(z => this.RegisterInfoServer.Comparer.Equals(z, platformInfo)));
            }
            return matchingInfo != null;
        }
       
        #endregion

        /// <summary>
        /// Gets the dictionary of the supported platform variants.
        /// </summary>
        public IDictionary<string, IDictionary<string, object>> SupportedPlatformVariants { get; private set; }

        /// <summary>
        /// Activates the platform on the system
        /// </summary>
        /// <param name="platformInfo">Platform register information</param>
        /// <returns>Returns the platform object</returns>
        public IPlatformObject ActivatePlatform(IPlatformRegisterInfo platformInfo)
        {
            IPlatformObject retVal = null;
            // A new info is activated by the derived seeker, and then the tree consistency is
            // checked. An already registered info is resolved by exact name to its existing
            // object.
            if (!IsAlreadyRegistered(platformInfo))
            {
                retVal = ActivatePlatformInternal(platformInfo);
                if (retVal != null)
                {
                    var consistency = retVal as IPlatformTreeConsistencySupport;
                    if (consistency != null)
                    {
                        consistency.AssureConsistency();
                    }
                }
            }
            else
            {
                // The name comparison is exact and case-sensitive. The result is null if no
                // registered object has that name.
                var po = this.pom.GetRegisteredPlatforms(p => string.Equals(p.PoName, platformInfo.Name));
                if (po != null)
                {
                    retVal = po.FirstOrDefault();
                }
            }
            // PlatformRegistered fires for both new and already registered platforms, but not when
            // no object was found.
            if (retVal != null)
            {
                List<IPlatformObject> list = new List<IPlatformObject>();
                list.Add(retVal);
                this.FirePlatformRegistered(list);
            }
            return retVal;
        }

        /// <summary>
        /// Deactivates the platform on the system 
        /// </summary>
        /// <param name="platformInfo">Platform register information</param>
        public void DeactivatePlatform(IPlatformRegisterInfo platformInfo)
        {
            // not needed in current platform architecture
        }

        /// <summary>
        /// Handles the platform registration in the <see cref="IPlatformObjectManager"/>.
        /// </summary>
        /// <param name="platformRegInfos">The platform register infos to be registered in the <see cref="IPlatformObjectManager"/>.</param>
        /// <returns>The registered platform objects.</returns>
        public abstract IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos);

        #region IDisposable implementation

        /// <summary>
        /// Disposes unmanaged resources.
        /// </summary>
        /// <param name="disposing">flag that indicates if managed resources may be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Activates the platform on the system 
        /// </summary>
        /// <param name="platformInfo">Platform register information</param>
        /// <returns>Returns the platform object</returns>
        protected abstract IPlatformObject ActivatePlatformInternal(IPlatformRegisterInfo platformInfo);

        /// <summary>
        /// Scans the HW if there are PlatformScanInformation
        /// </summary>
        /// <returns>collection of platform scan informations</returns>
        public virtual IEnumerable<IPlatformScanInformation> ScanPlatforms()
        {
            // The base class returns an empty list, never null.
            return new List<IPlatformScanInformation>();
        }

        /// <summary>
        /// Fires the platform registered event.
        /// </summary>
        /// <param name="registeredPlatforms">Platform objects to be registered.</param>
        protected void FirePlatformRegistered(IEnumerable<IPlatformObject> registeredPlatforms)
        {
            // The event fires once per platform, each time with its own event args. A null
            // collection or no subscribers raises nothing.
            if (PlatformRegistered != null && registeredPlatforms != null)
            {
                foreach (IPlatformObject po in registeredPlatforms)
                {
                    PlatformRegisteredEventArgs args = new PlatformRegisteredEventArgs(po);
                    DynamicDelegateInvoker.InvokeEvent(PlatformRegistered, this, args);
                }
            }
        }

        /// <summary>
        /// Veriefies the assignment mode and the corresponding platform regsiter info.
        /// </summary>
        /// <param name="mode">The assignment mode.</param>
        /// <param name="regInfoToAssing">The platform register info to assign.</param>
        /// <returns>Returns true if the platform register info data matches the mode settings.</returns>
        protected virtual bool ValidateAssignment(AssignmentMode mode, IPlatformRegisterInfo regInfoToAssing)
        {
            // Identical assignment needs a serial number. Equal assignment needs a board name or a
            // non-zero port address, so port 0 counts as unset. For example, an empty board name
            // with port 0 is rejected, while an empty board name with port 5 passes.
            if (mode == AssignmentMode.AssignIdentical && string.IsNullOrEmpty(regInfoToAssing.SerialNumber))
            {
                this.messageWrapper.Submit(new ErrorSNNotSetForAssignmetModeUseIdenticalPlatform(regInfoToAssing.PlatformType, mode.ToString()));
                return false;
            }

            if (mode == AssignmentMode.AssignEqual && string.IsNullOrEmpty(regInfoToAssing.BoardName) && regInfoToAssing.PortAddress == 0)
            {
                this.messageWrapper.Submit(new ErrorBoardNameAndPortNotSetForAssignmetModeUseEqualPlatform(regInfoToAssing.PlatformType, mode.ToString()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the register information to the server
        /// </summary>
        /// <param name="regInfo">Register information to add</param>
        /// <param name="updateRecent">It true recent will be updated</param>
        protected virtual void AddToRegisterInfoServer(IPlatformRegisterInfo regInfo, bool updateRecent)
        {
            // The info is wrapped in a one-element array because the server only accepts
            // collections.
            this.RegisterInfoServer.AddRegisterInfo(new IPlatformRegisterInfo[] { regInfo }, updateRecent);
        }

        #region Name handling

        /// <summary>
        /// Sets a unique name for the given platform register info.
        /// </summary>
        /// <param name="regInfo">The platform register info</param>
        /// <param name="usedNames">Names that are used in the experiment</param>
        /// <param name="defaultName">The default name</param>
        protected void SetRegisterInfoUniqueName(IPlatformRegisterInfo regInfo, IList usedNames, string defaultName)
        {
            // An existing name is kept only if it is non-empty and the info carries the
            // FromRecentHW key. Only the key's presence counts, not its value. In every other case
            // a temporary name is built from the name, or from defaultName when the name is empty.
            string name = regInfo.Name;
            // This is a snapshot of usedNames taken on entry. usedNames must be non-null, hold
            // only strings (Cast throws otherwise) and accept Add, because the new name is
            // appended to it below.
            IList<string> genericNameList = usedNames.Cast<string>().ToList();
            object recentInfo;
            if (string.IsNullOrEmpty(name) || !regInfo.Configuration.TryGetValue(FromRecentHW, out recentInfo))
            {
                string purename = string.IsNullOrEmpty(name) ? defaultName : name;
                name = this.PlatformNameServer.CreateTemporaryPlatformName(purename, (s) =>
                {
                    // A candidate is rejected if any used name matches it while ignoring case. For
                    // example, a used "platform" also blocks "PLATFORM". Null entries are skipped.
                    return !genericNameList.Any(usedName => usedName != null && usedName.Equals(s, StringComparison.InvariantCultureIgnoreCase));
                });
                regInfo.Name = name;
                // Appending the name lets later calls in the same batch treat it as taken, so two
                // platforms created together never get the same name.
                usedNames.Add(name);
            }
        }

        #endregion


        /// <summary>
        /// checks if register information belongs to seeker
        /// </summary>
        /// <param name="registerInfo">The platform register info to be validaded for the seeker</param>
        /// <returns>Returns true if the register information belongs to current seeker</returns>
        public virtual bool IsRegisterInfoValid(IPlatformRegisterInfo registerInfo)
        {
            if (registerInfo == null)
            {
                return false;
            }

            // Only the platform type is checked. It is compared as the enum's string form, ordinal
            // and case-sensitive.
            if (string.Equals(this.ProvidedPlatformType.ToString(), registerInfo.PlatformType) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a flag, if the seeker supports registrable <see cref="IPlatformObject"/>
        /// </summary>
        public virtual bool IsRegisterable { get { return true; } }

        /// <summary>
        /// Gets the PlatformObjectManager of this seeker
        /// </summary>
        protected IPlatformObjectManager2 PlatformObjectManager { get { return this.pom; } }

        /// <summary>
        /// Gets the platform name server.
        /// </summary>
        protected IPlatformNameServer PlatformNameServer { get { return this.PlatformObjectManager.PlatformNameServer; } }

        /// <summary>
        /// Gets the seeker of the platform object manager for the requested platform type
        /// </summary>
        /// <param name="type">The type of the seeker required.</param>
        /// <returns>The seeker of the requested type if exists, otherwise null is returned</returns>
        protected IPlatformSeeker GetSeeker(PlatformType type)
        {
            // The first seeker of the requested type is returned. The result is null if there is
            // none, or if the object found is not an IPlatformSeeker.
            return this.PlatformObjectManager.GetPlatformObjects(PlatformObjectType.PlatformSeeker, po => ((IPlatformObject)po).ProvidedPlatformType == type).FirstOrDefault() as IPlatformSeeker;
        }

        /// <summary>
        /// Gets the register info server of the platform object manager.
        /// </summary>
        protected IPlatformRegisterInfoServer RegisterInfoServer { get { return this.PlatformObjectManager.PlatformRegisterInfoServer; } }

        /// <summary>
        /// Gets the name of the recent sources
        /// </summary>
        /// <param name="filter">A filter predicate or <see langword="null"/></param>
        /// <returns>List of names</returns>
        protected IList GetRecentNames(Predicate<IPlatformRegisterInfo> filter)
        {
            List<string> list = new List<string>();
            IEnumerable<IPlatformRegisterInfo> infos = this.RegisterInfoServer.RecentHardware.GetItems(null, true);
            if (filter != null)
            {
                // The filter is applied lazily while the names are collected below.
                infos = infos.Where(x => filter(x));
            }

            foreach (var source in infos)
            {
                list.Add(source.Name);
            }

            return list;
        }

        /// <summary>
        /// Gets the platform register infos for the given platform type
        /// </summary>
        /// <param name="filter">A filter predicate or <see langword="null"/></param>
        /// <returns>List of IPlatformRegisterInfo</returns>
        protected IEnumerable<IPlatformRegisterInfo> GetFromRecentBySeekerType(Predicate<IPlatformRegisterInfo> filter)
        {
            // The filter is applied lazily, so the recent sources are evaluated again each time
            // the result is enumerated.
            var sources = this.RegisterInfoServer.RecentHardware.GetItems(new PlatformType[] { this.ProvidedPlatformType }, false);
            if (filter == null)
            {
                return sources;
            }
            return sources.Where(x => filter(x));
        }

        /// <summary>
        /// Reads the xml element and set the properties of the
        /// platform seeker
        /// </summary>
        /// <param name="configuration">the xml element</param>
        /// <remarks>Derived classed may ovverride this method to parse
        /// the configuration sting. </remarks>
        protected virtual void ReadConfiguration(object configuration)
        {
            // Only an XmlElement is parsed, so a string or a dictionary passes through without
            // effect. Comment nodes and unknown element names are ignored.
            XmlElement config = configuration as XmlElement;
            if (config != null && config.HasChildNodes)
            {
                foreach (XmlNode node in config.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Comment)
                    {
                        switch (node.Name)
                        {
                            case "SeekerPriority":
                                // int.Parse throws FormatException on non-numeric text, and the
                                // exception propagates out of Create.
                                priority = int.Parse(node.InnerText);
                                break;
                            case "SeekAvailablePlatforms":
                                // The flags are read as integers, not as "true"/"false". Any
                                // non-zero value enables the seek, so "2" counts as true and "0"
                                // counts as false.
                                this.seekAvailablePlatforms = Convert.ToBoolean(int.Parse(node.InnerText));
                                break;
                            case "SeekRecentPlatforms":
                                this.seekRecentPlatforms = Convert.ToBoolean(int.Parse(node.InnerText));
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the MessageWrapper of this instance, that is needed for using transactions for example
        /// </summary>
        protected torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper MessageWrapper
        {
            get { return this.messageWrapper; }
        }
        /// <summary>
        /// Gets the default PlatformName that is needed by createplatformobject
        /// </summary>
        protected virtual string DefaultPlatformName
        {
            get { return PlatformObjectManager.PlatformNameServer.GetDefaultName(this.ProvidedPlatformType); }
        }


        /// <summary>
        /// Gets the FeatureManager of this platform seeker, this FeatureManager is the context in which the seeker has been created
        /// </summary>
        protected IFeatureManager FeatureManager
        {
            get { return this.featureManager; }
        }

        /// <summary>
        /// this flag will be set by RegisterPlatformsInternal if the platform from recent is taken
        /// </summary>
        protected string FromRecentHW = "FromRecentHW";

        /// <summary>
        /// Helper class for STA invokation
        /// </summary>
        protected STAInvoker staInvoker = new STAInvoker();

        /// <summary>
        /// The Constructor of the base class <see cref="BasePlatformSeeker"/>
        /// </summary>
        /// <param name="platformType">The type of platform that this seeker provides it must also be convertable to string the ostring is used in <see cref="IPlatformObject.PoName"/>- it must not contain any signs which are not part of a filename</param>
        /// <param name="typeDescription">An understandable description of the platform seeker</param>
        /// <param name="pom">the PlatformObjectManager</param>
        /// <param name="name">the PlatformObjectName must be a valid non null filename</param>
        /// 
        public BasePlatformSeeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
        {
            this.platformType = platformType;
            this.typeDescription = typeDescription;
            // If the manager does not implement IPlatformObjectManager2, pom stays null, and every
            // member that goes through PlatformObjectManager throws NullReferenceException.
            this.pom = pom as IPlatformObjectManager2;
            this.PoName = name;
            this.messageWrapper = new MessageWrapper(PlatformManagementConstants.s_PlatformManagement, 2000, PlatformManagementConstants.GetComponentName());
            // The dictionary starts empty and can only be replaced from inside this class.
            SupportedPlatformVariants = new Dictionary<string, IDictionary<string, object>>();
        }
    }
}
