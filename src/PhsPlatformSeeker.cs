namespace torneTec.PlatformManagement.PlatformSeekers
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using torneTec.InterfaceDefinitions.PlatformManagement;
  using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
  using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
  using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
  using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
  using torneTec.PlatformManagement.Automation;
  using torneTec.PlatformManagement.Foundation;
  using torneTec.PlatformManagement.Foundation.Utils;
  using torneTec.PlatformManagement.PlatformObjects;
  using torneTec.PlatformManagement.PlatformObjects.Messages;
  using torneTec.PlatformManagement.PlatformSeekers.Messages;

  /// <summary>
  /// Provides a platform seeker which is able to seek torneTec PHS boards.
  /// </summary>
  public class PhsPlatformSeeker : BasePlatformSeeker
  {
    #region Private data fields

    /// <summary>
    /// Exists only for the PHS types handled in Create. It is null for all other types and after
    /// disposal.
    /// </summary>
    private DS230xDetection ds230xDetection = null;

    #endregion Private data fields

    #region Protected data fields

    /// <summary>
    /// Maps the provided platform type to the driver's board type. Used for every driver-side match
    /// and registration.
    /// </summary>
    protected Dictionary<string, ClibPlatformType> platformTypeMap;

    /// <summary>
    /// Configuration key that carries the driver board index from the register info into the
    /// creation info.
    /// </summary>
    protected const string BoardIndex = "BoardIndex";

    #endregion Protected data fields

    #region Construction, initializing, disposing

    /// <summary>
    /// Initialises a new instance of the <see cref="PhsPlatformSeeker"/> class.
    /// </summary>
    /// <param name="platformType">Platform type.</param>
    /// <param name="typeDescription">Description of the platform type.</param>
    /// <param name="pom">The platform object manager.</param>
    /// <param name="name">The seeker name.</param>
    public PhsPlatformSeeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
      : base(platformType, typeDescription, pom, name)
    {
      // The map is built once per seeker, before any seek or registration can run.
      this.platformTypeMap = ClibPlatformTypeHelper.InitMap();
    }

    #endregion Construction, initializing, disposing

    #region Internal methods

    /// <summary>
    /// Registers platform infos.
    /// </summary>
    /// <param name="platformRegInfos">Platform infos to be registered.</param>
    /// <returns>Returns the registered platforms.</returns>
    public override IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
    {
      List<IPlatformObject> registeredPlatforms = null;
      List<IPlatformRegisterInfo> detectedPlatforms = new List<IPlatformRegisterInfo>();
      ClibPlatformType clibPlatformType = ClibPlatformTypeHelper.GetClibPlatformType(this.platformTypeMap, this.ProvidedPlatformType);
      List<IClibPlatformInfo> availablePlatforms = null;
      IEnumerable<IPlatformRegisterInfo> netPlatformRegInfos = platformRegInfos.Where(x => x.ConnectionType == InterfaceConnectionType.NetConnected);
      IEnumerable<IPlatformRegisterInfo> busPlatformRegInfos = platformRegInfos.Where(x => x.ConnectionType == InterfaceConnectionType.BoardConnected);

      // get recent for apply names
      IEnumerable<IPlatformRegisterInfo> recentHardwares = this.RegisterInfoServer.RecentHardware.GetItems(new[] { this.ProvidedPlatformType }, false);

      // Register net boards
      foreach (IPlatformRegisterInfo platformRegInfo in netPlatformRegInfos)
      {
        if (this.IsAlreadyRegistered(platformRegInfo))
        {
          string address = FormatHelper.GetHexString(platformRegInfo.PortAddress);
          this.MessageWrapper.SubmitAndForget(new IDS_ALREADY_IN_USE(this.ProvidedPlatformType.ToString(), address));
          continue;
        }

        using (ConnectionHelper helper = new ConnectionHelper(this.PlatformObjectManager, this.MessageWrapper))
        {
          if (helper.TryConnect(platformRegInfo.IPAddress, out uint netBoxIndex, platformRegInfo.Name))
          {
            IPlatformRegisterInfo info = null;

            // The available net boards are read once per batch and refreshed from the driver. The
            // list is reset to null after a non-plug-and-play registration, so the next board sees
            // the new driver entry.
            if (availablePlatforms == null)
            {
              availablePlatforms = new List<IClibPlatformInfo>();
              availablePlatforms.AddRange(this.GetAvailablePlatformsFromClib(ConnectionType.NetConnected, true, (IClibPlatformInfo platformInfo) => true));
            }

            IClibPlatformInfo netPlatformInfo = availablePlatforms
              .FirstOrDefault(x =>
              {
                // With a serial number, the match requires type, net box index, port and serial.
                // Without one, the first board with matching type, box and port is taken.
                if (!string.IsNullOrEmpty(platformRegInfo.SerialNumber))
                {
                  return x.BoardType == clibPlatformType
                    && x.ExpansionInterfaceIndex == netBoxIndex
                    && x.PortAddress == platformRegInfo.PortAddress
                    && string.Equals(x.SerialNumber.ToString(), platformRegInfo.SerialNumber);
                }

                return x.BoardType == clibPlatformType
                    && x.ExpansionInterfaceIndex == netBoxIndex
                    && x.PortAddress == platformRegInfo.PortAddress;
              });

            // register none plug&play platform
            if (netPlatformInfo == null)
            {
              IPlatformRegisterInfo registerInfo = this.RegisterPlatformsInternal(new[] { platformRegInfo })
                .FirstOrDefault();

              // compare serial number (serial number can be empty)
              if (registerInfo != null && (string.IsNullOrEmpty(platformRegInfo.SerialNumber) || string.Equals(platformRegInfo.SerialNumber, registerInfo.SerialNumber)))
              {
                info = registerInfo;

                // force update of available platform infos
                availablePlatforms = null;
              }
            }
            else
            {
              // If the net client cannot be resolved, info stays null and the loop stops at the
              // break below.
              if (helper.GetNetClient(netBoxIndex, out string netClient))
              {
                PlatformRegisterInfo registerInfo = this.CreateRegisterInfo(
                  netPlatformInfo,
                  netClient);

                // check for already registered board
                if (this.IsAlreadyRegistered(registerInfo))
                {
                  string address = FormatHelper.GetHexString(platformRegInfo.PortAddress);
                  this.MessageWrapper.SubmitAndForget(new IDS_ALREADY_IN_USE(this.ProvidedPlatformType.ToString(), address));
                }
                else
                {
                  info = registerInfo;
                }
              }
            }

            // A successfully detected board continues with the next entry. Any failure inside the
            // connected branch leaves the loop without a failure message. The failure message
            // below is reached only when TryConnect itself fails.
            if (info != null)
            {
              detectedPlatforms.Add(info);
              continue;
            }

            break;
          }

          // failed
          string failedAddress = FormatHelper.GetHexString(platformRegInfo.PortAddress);
          this.MessageWrapper.SubmitAndForget(new IDS_REGISTER_FAILED(platformRegInfo.PlatformType, failedAddress));
        }
      }

      // Register bus boards
      availablePlatforms = null;
      foreach (IPlatformRegisterInfo platformRegInfo in busPlatformRegInfos)
      {
        if (this.IsAlreadyRegistered(platformRegInfo))
        {
          string address = FormatHelper.GetHexString(platformRegInfo.PortAddress);
          this.MessageWrapper.SubmitAndForget(new IDS_ALREADY_IN_USE(this.ProvidedPlatformType.ToString(), address));
          continue;
        }

        IPlatformRegisterInfo info = null;

        // The first pass refreshes the driver list. Later passes append the unrefreshed list
        // again, so entries can appear more than once. FirstOrDefault still returns the first
        // match.
        if (availablePlatforms == null)
        {
          availablePlatforms = new List<IClibPlatformInfo>();

          // seek bus platforms, because the netboard can also be directly connected to platform
          availablePlatforms.AddRange(this.GetAvailablePlatformsFromClib(ConnectionType.BoardConnected, true, (IClibPlatformInfo platformInfo) => true));
        }
        else
        {
          availablePlatforms.AddRange(this.GetAvailablePlatformsFromClib(ConnectionType.BoardConnected, false, (IClibPlatformInfo platformInfo) => true));
        }

        IClibPlatformInfo clibPlatformInfo = availablePlatforms
          .FirstOrDefault(x =>
          {
            if (!string.IsNullOrEmpty(platformRegInfo.SerialNumber))
            {
              return x.BoardType == clibPlatformType
               && x.PortAddress == platformRegInfo.PortAddress
               && string.Equals(x.SerialNumber.ToString(), platformRegInfo.SerialNumber);
            }

            return x.BoardType == clibPlatformType
             && x.PortAddress == platformRegInfo.PortAddress;
          });

        // register none plug&play platform
        if (clibPlatformInfo == null)
        {
          IPlatformRegisterInfo registerInfo = this.RegisterPlatformsInternal(new[] { platformRegInfo })
            .FirstOrDefault();

          // compare serial number (serial number can be empty)
          if (registerInfo != null && (string.IsNullOrEmpty(platformRegInfo.SerialNumber) || string.Equals(platformRegInfo.SerialNumber, registerInfo.SerialNumber)))
          {
            info = registerInfo;

            // force update of available platform infos
            availablePlatforms = null;
          }
        }
        else
        {
          // bus boards register information
          info = this.CreateRegisterInfo(clibPlatformInfo, null);
        }

        if (info != null)
        {
          detectedPlatforms.Add(info);
          continue;
        }

        break;
      }

      // register platforms
      foreach (IPlatformRegisterInfo registeredPlatform in detectedPlatforms)
      {
        // Recent entries are matched only by serial number. A matching entry supplies the stored
        // name and overwrites configuration keys of the same name, but leaves other keys
        // untouched.
        IPlatformRegisterInfo info = recentHardwares.FirstOrDefault(x => object.Equals(x.SerialNumber, registeredPlatform.SerialNumber));

        if (info != null)
        {
          registeredPlatform.Name = info.Name;

          foreach (string key in info.Configuration.Keys)
          {
            registeredPlatform.Configuration[key] = info.Configuration[key];
          }
        }

        IEnumerable<IPlatformObject> platformObjects = this.CreatePlatformObjects(new[] { registeredPlatform });

        // The result stays null when nothing was detected. Both FirePlatformRegistered and the
        // caller then receive null rather than an empty list.
        if (registeredPlatforms == null)
        {
          registeredPlatforms = new List<IPlatformObject>();
        }

        registeredPlatforms.AddRange(platformObjects);
      }

      this.FirePlatformRegistered(registeredPlatforms);

      return registeredPlatforms;
    }

    #region Overrides of BasePlatformSeeker

    /// <summary>
    /// Seeks the available hardware.
    /// </summary>
    /// <param name="connectionTypes">Connection types of required platforms.</param>
    /// <returns>Returns <c>true</c> if the request was successfully processed, <c>false</c> otherwise.</returns>
    protected override bool SeekAvailablePlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
    {
      List<IPlatformRegisterInfo> detectedPlatforms = new List<IPlatformRegisterInfo>();
      bool busAccess = connectionTypes.Any(x => x == InterfaceConnectionType.BoardConnected);
      bool netAccess = connectionTypes.Any(x => x == InterfaceConnectionType.NetConnected);

      if (busAccess)
      {
        // seek bus boards
        this.SeekAvailableBusPlatforms(ref detectedPlatforms);
      }

      if (netAccess)
      {
        // seek net boards
        this.SeekAvailableNetPlatforms(ref detectedPlatforms);
      }

      IEnumerable<IPlatformObject> detectedPlatformObjects = null;
      if (detectedPlatforms.Any())
      {
        // Boards that already have a platform object are filtered out, so a repeated seek creates
        // no duplicates.
        List<IPlatformRegisterInfo> unknownPlatforms = new List<IPlatformRegisterInfo>(detectedPlatforms.Where(x => !this.IsAlreadyRegistered(x)));
        detectedPlatformObjects = this.CreatePlatformObjects(unknownPlatforms);
      }

      if (detectedPlatformObjects != null)
      {
        this.FirePlatformRegistered(detectedPlatformObjects);
      }

      return true;
    }

    /// <summary>
    /// Seeks available bus boards
    /// </summary>
    /// <param name="detectedPlatforms">Returns detected platform information.</param>
    protected virtual void SeekAvailableBusPlatforms(ref List<IPlatformRegisterInfo> detectedPlatforms)
    {
      // check for unknown bus boards
      if (((IPlatformObjectAccessInternal)this.PlatformObjectManager).AvailableBusPlatforms.Any(x => x.SerialNumber == 0))
      {
        // force update of (n)available platform infos
        ((IPlatformObjectAccessInternal)this.PlatformObjectManager).GetAvailablePlatformsFromClib(ConnectionType.BoardConnected, true);
      }

      // get available bus boards
      IEnumerable<IClibPlatformInfo> availableBusPlatforms = this.GetAvailablePlatformsFromClib(ConnectionType.BoardConnected, info => info.BoardType == ClibPlatformTypeHelper.GetClibPlatformType(this.platformTypeMap, this.ProvidedPlatformType));

      // determine properties of detected bus boards
      List<IPlatformRegisterInfo> recentBusBoards = new List<IPlatformRegisterInfo>(this.GetFromRecentBySeekerType(info => true));
      foreach (IClibPlatformInfo busPlatformInfo in availableBusPlatforms)
      {
        // An empty net client makes this a board-connected register info.
        PlatformRegisterInfo registerInfo = this.CreateRegisterInfo(busPlatformInfo, string.Empty);
        // Recent bus boards are matched by serial number only. A board known from the recent list
        // but marked inactive is skipped. An unknown board is always reported.
        IPlatformRegisterInfo info = recentBusBoards.FirstOrDefault(x => object.Equals(registerInfo.SerialNumber, x.SerialNumber));

        if (info != null)
        {
          if (info.Active)
          {
            registerInfo.Name = info.Name;
            detectedPlatforms.Add(registerInfo);
          }
        }
        else
        {
          detectedPlatforms.Add(registerInfo);
        }
      }
    }

    /// <summary>
    /// Seeks available net boards
    /// </summary>
    /// <param name="detectedPlatforms">Returns detected platform information.</param>
    protected virtual void SeekAvailableNetPlatforms(ref List<IPlatformRegisterInfo> detectedPlatforms)
    {
      IEnumerable<IPlatformRegisterInfo> recentNetBoards = this.GetFromRecentBySeekerType(info => info.ConnectionType == InterfaceConnectionType.NetConnected);

      IEnumerable<IClibPlatformInfo> availableNetPlatforms = null;
      using (ConnectionHelper helper = new ConnectionHelper(this.PlatformObjectManager, this.MessageWrapper))
      {
        // Net boards are read only while a connection exists. Without one, nothing is added and no
        // message is produced here.
        if (helper.IsConnected)
        {
          availableNetPlatforms = this.GetAvailablePlatformsFromClib(ConnectionType.NetConnected, info => info.BoardType == ClibPlatformTypeHelper.GetClibPlatformType(this.platformTypeMap, this.ProvidedPlatformType));
        }

        if (availableNetPlatforms != null)
        {
          foreach (IClibPlatformInfo netPlatformInfo in availableNetPlatforms)
          {
            if (helper.GetNetClient(netPlatformInfo.ExpansionInterfaceIndex, out string netClient))
            {
              PlatformRegisterInfo registerInfo = this.CreateRegisterInfo(netPlatformInfo, netClient);
              // Net boards are matched with the register info server's comparer, which can
              // consider more than the serial number, for example the assignment mode.
              IPlatformRegisterInfo info = recentNetBoards.FirstOrDefault(x => this.RegisterInfoServer.Comparer.Equals(registerInfo, x));

              if (info != null)
              {
                if (info.Active)
                {
                  registerInfo.Name = info.Name;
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

    /// <summary>
    /// Gets available platform information from the clib access.
    /// </summary>
    /// <param name="driverType">Type of the clib access.</param>
    /// <param name="filter">The filter.</param>
    /// <returns></returns>
    protected IEnumerable<IClibPlatformInfo> GetAvailablePlatformsFromClib(ConnectionType driverType, Predicate<IClibPlatformInfo> filter)
    {
      return this.GetAvailablePlatformsFromClib(driverType, false, filter);
    }

    /// <summary>
    /// Gets the available platforms from CLIB
    /// </summary>
    /// <param name="driverType">Type of the driver.</param>
    /// <param name="refresh">If <c>true</c> forces a refresh of available platform informations.</param>
    /// <param name="filter">The filter.</param>
    /// <returns></returns>
    protected virtual IEnumerable<IClibPlatformInfo> GetAvailablePlatformsFromClib(ConnectionType driverType, bool refresh, Predicate<IClibPlatformInfo> filter)
    {
      List<IClibPlatformInfo> availablePlatforms = new List<IClibPlatformInfo>();
      IEnumerable<IClibPlatformInfo> clibPlatformInfo = ((IPlatformObjectAccessInternal)this.PlatformObjectManager).GetAvailablePlatformsFromClib(driverType, refresh);

      if (filter != null)
      {
        // The Boardindex is only valid if there is no output of serialnumber.
        clibPlatformInfo = clibPlatformInfo.Where(x => filter.Invoke(x) && x.SerialNumber != 0);
      }

      availablePlatforms.AddRange(clibPlatformInfo);
      return availablePlatforms;
    }

    /// <summary>
    /// Seeks the recent hardware.
    /// </summary>
    /// <param name="connectionTypes">Connection types of required platforms.</param>
    /// <returns>Returns <c>true</c> if the request was successfully processed, <c>false</c> otherwise.</returns>
    protected override bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
    {
      bool seekBus = connectionTypes.Any(x => x == InterfaceConnectionType.BoardConnected);
      bool seekNet = connectionTypes.Any(x => x == InterfaceConnectionType.NetConnected);

      // bus and net active recent hardware
      IEnumerable<IPlatformRegisterInfo> recent = this.GetFromRecentBySeekerType(
        info => info.Active && (info.ConnectionType == InterfaceConnectionType.BoardConnected && seekBus || info.ConnectionType == InterfaceConnectionType.NetConnected && seekNet));

      // available board platforms
      IEnumerable<IClibPlatformInfo> releaseBusPlatforms = ((IPlatformObjectAccessInternal)this.PlatformObjectManager).AvailableBusPlatforms.Where(x => x.SerialNumber == 0);

      // available net platforms
      IEnumerable<IClibPlatformInfo> releaseNetPlatforms = ((IPlatformObjectAccessInternal)this.PlatformObjectManager).AvailableNetPlatforms.Where(x => x.SerialNumber == 0);

      // register the recent platforms
      // => already registered platforms, net platforms server not available and not connected platforms will be return.
      List<IPlatformRegisterInfo> recentPlatforms = new List<IPlatformRegisterInfo>(recent);
      List<IPlatformRegisterInfo> platformRegisterInfos = new List<IPlatformRegisterInfo>();
      List<IPlatformRegisterInfo> registeredPlatforms;
      IEnumerable<IPlatformObject> detectedPlatformObjects;

      foreach (IPlatformRegisterInfo recentInfo in recentPlatforms)
      {
        // Recent boards that already have a platform object are skipped before any driver work is
        // done.
        if (this.IsAlreadyRegistered(recentInfo))
        {
          continue;
        }

        bool isNotRegisteredAtDriver = false;

        // If the hardware is not affected by Plug & Play, it cannot be detected with a "GetAvailablePlatform" call
        // If the hardware is connected, it does not exist in the clib access
        if (recentInfo.ConnectionType == InterfaceConnectionType.NetConnected)
        {
          // The type is compared as an upper-cased string, because the driver type is an enum
          // while the recent entry stores a type name.
          isNotRegisteredAtDriver = releaseNetPlatforms.Any(offPlatform => offPlatform.PortAddress == recentInfo.PortAddress && offPlatform.BoardType.ToString().ToUpper().Equals(recentInfo.PlatformType.ToUpper()));
        }
        else
        {
          isNotRegisteredAtDriver = releaseBusPlatforms.Any(offPlatform => offPlatform.PortAddress == recentInfo.PortAddress && offPlatform.BoardType.ToString().ToUpper().Equals(recentInfo.PlatformType.ToUpper()));
        }


        if (isNotRegisteredAtDriver)
        {
          // show message that we have found recent hw in the ini file which is not present at the ini file of the device driver
          this.MessageWrapper.SubmitAndForget(new InfoIgnoreRegisteredAtDriverButOffPlatform(recentInfo.Name));
          continue;
        }

        platformRegisterInfos.Add(recentInfo);
      }

      // register
      registeredPlatforms = new List<IPlatformRegisterInfo>(this.RegisterPlatformsInternal(platformRegisterInfos));

      // determine properties of detected bus boards
      List<IPlatformRegisterInfo> platformObjectRegisterInfos = new List<IPlatformRegisterInfo>();
      foreach (IPlatformRegisterInfo registered in registeredPlatforms)
      {
        // Registered boards are paired with their recent entries by serial number to restore the
        // stored name. Boards without a pair are added only if not registered yet.
        IPlatformRegisterInfo info = platformRegisterInfos.FirstOrDefault(x => object.Equals(x.SerialNumber, registered.SerialNumber));

        if (info != null)
        {
          registered.Name = info.Name;

          // add info object
          platformObjectRegisterInfos.Add(registered);
        }
        else
        {
          if (!this.IsAlreadyRegistered(registered))
          {
            platformObjectRegisterInfos.Add(registered);
          }
        }
      }

      // create platform objects
      detectedPlatformObjects = null;
      if (platformObjectRegisterInfos.Any())
      {
        detectedPlatformObjects = this.CreatePlatformObjects(platformObjectRegisterInfos);
      }

      if (detectedPlatformObjects != null)
      {
        this.FirePlatformRegistered(detectedPlatformObjects);
      }

      return true;
    }

    /// <summary>
    /// Creates the platform objects.
    /// </summary>
    /// <param name="detectedPlatforms">The detected platforms info.</param>
    /// <returns></returns>
    protected IEnumerable<IPlatformObject> CreatePlatformObjects(IEnumerable<IPlatformRegisterInfo> detectedPlatforms)
    {
      return this.CreatePlatformObjects(detectedPlatforms, true);
    }

    /// <summary>
    /// Creates the platform objects.
    /// </summary>
    /// <param name="detectedPlatforms">The detected platforms info.</param>
    /// <param name="updateRecent">Indicates whether the recent hardware should update.</param>
    /// <returns></returns>
    protected override IEnumerable<IPlatformObject> CreatePlatformObjects(IEnumerable<IPlatformRegisterInfo> detectedPlatforms, bool updateRecent)
    {
      List<IPlatformObject> platformObjects = new List<IPlatformObject>();

      // get all used names
      ArrayList usedNames = new ArrayList(this.GetRecentNames(null));

      // create new platform objects
      foreach (IPlatformRegisterInfo registerInfo in detectedPlatforms)
      {
        IPlatformObject platformObject = this.CreatePlatformObject(registerInfo, usedNames, updateRecent);
        if (platformObject != null)
        {
          platformObjects.Add(platformObject);
        }
      }

      return platformObjects;
    }

    /// <summary>
    /// Creates a platform object from platform information.
    /// </summary>
    /// <param name="regInfo">The platform info for the object to create.</param>
    /// <param name="usedNames">A list of all used platform names.</param>
    /// <param name="updateRecent">if set to <c>true</c> the recent will update.</param>
    /// <returns></returns>
    protected override IPlatformObject CreatePlatformObject(IPlatformRegisterInfo regInfo, IList usedNames, bool updateRecent)
    {
      if (this.staInvoker.InvokeRequired)
      {
        // Re-enters this same method on the STA thread through a delegate bound by name. The
        // delegate signature must keep matching this override's parameters and return type, or
        // CreateDelegate throws at runtime.
        var delegateCreatePlatformObject = (torneTec.Common.Automation.STAInvoker.STACallWrapper<IPlatformObject, IPlatformRegisterInfo, IList, bool>) Delegate.CreateDelegate(
            typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<IPlatformObject, IPlatformRegisterInfo, IList, bool>),
            this,
            "CreatePlatformObject");

        // usedNames is handed across threads by reference, so names added on the STA thread are
        // seen by the caller's later iterations.
        return this.staInvoker.Call(delegateCreatePlatformObject, regInfo, usedNames, updateRecent);
      }

      #region WA_1396591

      // check that the board name is not used at another board;
      // a missing name is created automatically

      // get old name
      string name = regInfo.Name;

      // if name empty, create a new automatic name
      if (string.IsNullOrEmpty(name))
      {
        // if BoardName not empty and not stored at usedNames
        if (!string.IsNullOrEmpty(regInfo.BoardName) && !usedNames.Contains(regInfo.BoardName))
        {
          name = regInfo.BoardName;
        }
        else
        {
          // create temporary name
          name = this.PlatformNameServer.CreateTemporaryPlatformName(
            this.DefaultPlatformName,
            delegate (string s)
            {
              return !usedNames.Contains(s);
            });
        }

        // store new name
        regInfo.Name = name;

        // add name
        usedNames.Add(name);
      }

      #endregion

      // get create info
      IPlatformCreationInfo creationInfo = this.GetPlatformCreationInfo(regInfo);

      // create platform
      IPlatformObject platformObject = ((IPlatformObjectAccessInternal)this.PlatformObjectManager).CreateNamedPlatform(this.ProvidedPlatformType, creationInfo, name);

      if (platformObject != null)
      {
        // register infos
        var register = platformObject as IPlatformRegister;
        if (register != null)
        {
          // Platforms that do not implement IPlatformRegister still get their register information
          // stored by the server below.
          register.Register(regInfo);
        }

        // update register information
        this.RegisterInfoServer.AddRegisterInfo(new[] { regInfo }, updateRecent);
      }

      return platformObject;
    }

    /// <summary>
    /// Registers a list of platforms in internal mode.
    /// </summary>
    /// <param name="platformRegInfo">The platform info.</param>
    /// <returns></returns>
    protected override IEnumerable<IPlatformRegisterInfo> RegisterPlatformsInternal(IEnumerable<IPlatformRegisterInfo> platformRegInfo)
    {
      List<IPlatformRegisterInfo> listOfRegisteredPlatforms = new List<IPlatformRegisterInfo>();
      List<IPlatformRegisterInfo> registeredPlatforms = new List<IPlatformRegisterInfo>();

      // A null input yields an empty list rather than null, so callers can use FirstOrDefault()
      // without a null check.
      if (platformRegInfo == null)
      {
        return listOfRegisteredPlatforms;
      }

      // register bus boards
      IEnumerable<IPlatformRegisterInfo> busPlatformRegInfo = platformRegInfo.Where(x => x.ConnectionType == InterfaceConnectionType.BoardConnected);
      foreach (IPlatformRegisterInfo info in busPlatformRegInfo)
      {
        if (this.RegisterBusPlatform(info, registeredPlatforms))
        {
          registeredPlatforms.Add(info);
        }
      }

      // get register information for registered bus platforms
      if (registeredPlatforms.Any())
      {
        // Refreshes the driver list, because the boards just registered without plug-and-play only
        // appear after a refresh. Each one is then found again by the board name the driver
        // assigned.
        IEnumerable<IClibPlatformInfo> availablePlatforms = this.GetAvailablePlatformsFromClib(ConnectionType.BoardConnected, true, info => true);
        foreach (IPlatformRegisterInfo info in registeredPlatforms)
        {
          // A registered board with no matching driver entry is left out of the result without any
          // message.
          IClibPlatformInfo clibInfo = availablePlatforms.FirstOrDefault(x => string.Equals(x.BoardName, info.BoardName));

          if (clibInfo != null)
          {
            PlatformRegisterInfo availabeInfo = this.CreateRegisterInfo(clibInfo, null);
            listOfRegisteredPlatforms.Add(availabeInfo);
          }
        }

        // clear registered list
        registeredPlatforms.Clear();
      }

      // register net platform connected directly to the host (network connected)
      // prepare the network setup list for enabling the board
      IEnumerable<IPlatformRegisterInfo> netPlatformRegInfo = platformRegInfo.Where(x => x.ConnectionType == InterfaceConnectionType.NetConnected);
      // Boards are grouped by IP address so that each network interface is connected once, and all
      // boards behind it are registered under that connection. The first board's name is passed as
      // the connection label.
      IEnumerable<string> netInterfaces = netPlatformRegInfo.Select(z => z.IPAddress).Distinct();

      using (ConnectionHelper helper = new ConnectionHelper(this.PlatformObjectManager, this.MessageWrapper))
      {
        foreach (string netInterface in netInterfaces)
        {
          IEnumerable<IPlatformRegisterInfo> infos = netPlatformRegInfo.Where(z => z.IPAddress == netInterface);
          uint netBoxIndex = 0;
          if (helper.TryConnect(netInterface, out netBoxIndex, infos.FirstOrDefault()?.Name))
          {
            foreach (IPlatformRegisterInfo info in infos)
            {
              if (this.RegisterNetPlatform(info, registeredPlatforms))
              {
                registeredPlatforms.Add(info);
              }
            }
          }
        }

        // get register information for registered net platforms
        if (registeredPlatforms.Any())
        {
          IEnumerable<IClibPlatformInfo> availablePlatforms = this.GetAvailablePlatformsFromClib(ConnectionType.NetConnected, true, info => true);
          foreach (IPlatformRegisterInfo info in registeredPlatforms)
          {
            IClibPlatformInfo clibInfo = availablePlatforms.FirstOrDefault(x => string.Equals(x.BoardName, info.BoardName));

            // if the infor are not null and the connection could established, register the information at the Port database (PTS). If the device connected Plug&Play
            // the call helper.TryConnect(xxx) wil trigger the registering on it automatic.
            uint netBoxIndex = 0;
            // TryConnect is called again per board to get the net box index for the net client
            // lookup. For plug-and-play devices this connect also triggers their registration.
            if (clibInfo != null && helper.TryConnect(info.IPAddress, out netBoxIndex, info.Name))
            {
              if (helper.GetNetClient(netBoxIndex, out string netClient))
              {
                PlatformRegisterInfo availabeInfo = this.CreateRegisterInfo(clibInfo, netClient);
                listOfRegisteredPlatforms.Add(availabeInfo);
              }
              else
              {
                // If no net client can be resolved, the configured IP address is used instead. The
                // result is therefore still marked as net-connected.
                PlatformRegisterInfo availabeInfo = this.CreateRegisterInfo(clibInfo, info.IPAddress);
                listOfRegisteredPlatforms.Add(availabeInfo);
              }
            }
          }
        }
      }

      return listOfRegisteredPlatforms;
    }

    /// <summary>
    /// Query whether the given name is used on the managed ports;
    /// </summary>
    /// <param name="name">the name</param>
    /// <param name="registeredBoards">the available clib platforms</param>
    /// <returns><c>true</c> on free name, <c>false</c> on otherwise</returns>
    protected bool IsFreeBoardName(string name, IEnumerable<IClibPlatformInfo> registeredBoards)
    {
      // The comparison is case-insensitive with the current culture, so names differing only in
      // case count as taken.
      return !registeredBoards.Any((x) => string.Equals(x.BoardName, name, StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// Register a bus platform a list of platforms in internal and external mode.
    /// </summary>
    /// <param name="platformInfo">The platform info.</param>
    /// <param name="registeredPlatforms">The already registered platforms.</param>
    /// <returns></returns>
    protected virtual bool RegisterBusPlatform(IPlatformRegisterInfo platformInfo, IEnumerable<IPlatformRegisterInfo> registeredPlatforms)
    {
      bool result = false;
      IClibAccessManagement accessManagement = ((IPlatformObjectAccessInternal)this.PlatformObjectManager).GetMasterClibAccessManagement(ConnectionType.BoardConnected);

      if (accessManagement != null)
      {
        string boardName = platformInfo.Name;

        // check for new creating name
        if (string.IsNullOrEmpty(boardName))
        {
          // create board name for new platform
          List<string> usedBoardNames = new List<string>();

          foreach (IClibPlatformInfo clibPlatformInfo in ((IPlatformObjectAccessInternal)this.PlatformObjectManager).AvailableBusPlatforms)
          {
            usedBoardNames.Add(clibPlatformInfo.BoardName);
          }

          boardName = this.PlatformNameServer.CreateTemporaryPlatformName(
            this.DefaultPlatformName,
            delegate (string s)
            {
              // check for unused board name
              return !usedBoardNames.Contains(s) && !registeredPlatforms.Any(x => x.BoardName == s);
            });
        }

        // check for already registered board name
        if (!IsFreeBoardName(boardName, ((IPlatformObjectAccessInternal)this.PlatformObjectManager).AvailableBusPlatforms))
        {
          boardName = null;
        }

        // register bus connected hardware as none plug&play
        ClibPlatformType clibPlatformType = ClibPlatformTypeHelper.GetClibPlatformType(this.platformTypeMap, this.ProvidedPlatformType);

        try
        {
          // The board name chosen above is passed nowhere. The out parameter replaces it with the
          // name the driver assigned, and that name is what identifies the board afterwards.
          accessManagement.RegisterNonPlugPlayPlatform(
            clibPlatformType,
            0,   // boardIndex
            platformInfo.PortAddress,
            out boardName);
          // RegisterPlatformsInternal later matches driver entries by this BoardName, so it must
          // be the name returned by the driver.
          platformInfo.BoardName = boardName;
          result = true;
        }
        catch (ClibAccessException ex)
        {
          // A driver failure is reported and turns into false. The board is then missing from the
          // returned list instead of stopping the whole batch.
          this.MessageWrapper.Submit(new ClibError(ex.DspErrorCode));
        }
      }

      return result;
    }

    /// <summary>
    /// Register a net platform a list of platforms in internal and external mode.
    /// </summary>
    /// <param name="platformInfo">The platform info.</param>
    /// <param name="registeredPlatforms">The already registered platforms.</param>
    /// <returns></returns>
    protected virtual bool RegisterNetPlatform(IPlatformRegisterInfo platformInfo, IEnumerable<IPlatformRegisterInfo> registeredPlatforms)
    {
      bool result = false;

      // register hardware as none plug&play
      using (ConnectionHelper helper = new ConnectionHelper(this.PlatformObjectManager, this.MessageWrapper))
      {
        ClibPlatformType clibPlatformType = ClibPlatformTypeHelper.GetClibPlatformType(this.platformTypeMap, this.ProvidedPlatformType);
        string netClient = platformInfo.IPAddress;

        try
        {
          if (helper.TryConnect(netClient, out uint netBoxIndex, platformInfo.Name))
          {
            string boardName = platformInfo.Name;

            // check for new creating name
            if (string.IsNullOrEmpty(boardName))
            {
              // create board name for new platform
              List<string> usedBoardNames = new List<string>();

              foreach (IClibPlatformInfo clibPlatformInfo in ((IPlatformObjectAccessInternal)this.PlatformObjectManager).AvailableNetPlatforms)
              {
                usedBoardNames.Add(clibPlatformInfo.BoardName);
              }

              boardName = this.PlatformNameServer.CreateTemporaryPlatformName(
                this.DefaultPlatformName,
                delegate (string s)
                {
                  // check for unused board name
                  return !usedBoardNames.Contains(s) && !registeredPlatforms.Any(x => x.BoardName == s);
                });
            }

            // check for already registered board name
            if (!IsFreeBoardName(boardName, ((IPlatformObjectAccessInternal)this.PlatformObjectManager).AvailableNetPlatforms))
            {
              boardName = null;
            }

            helper.ClibAccessManagement.RegisterNonPlugPlayPlatform(
              clibPlatformType,
              netBoxIndex,
              platformInfo.PortAddress,
              out boardName);
            platformInfo.BoardName = boardName;
            result = true;
          }
        }
        catch (ClibAccessException ex)
        {
          this.MessageWrapper.Submit(new ClibError(ex.DspErrorCode));
        }
      }

      return result;
    }

    /// <summary>
    /// Creates the registration information.
    /// </summary>
    /// <param name="platformInfo">The platform info.</param>
    /// <param name="netClient">The device net client address.</param>
    /// <returns>Returns the platform register information.</returns>
    protected virtual PlatformRegisterInfo CreateRegisterInfo(IClibPlatformInfo platformInfo, string netClient)
    {
      PlatformRegisterInfo registerInfo = new PlatformRegisterInfo
      {
        BoardName = platformInfo.BoardName,
        PlatformType = this.ProvidedPlatformType.ToString(),
        PortAddress = platformInfo.PortAddress,
        SerialNumber = platformInfo.SerialNumber.ToString(),
        AliasName = string.Empty,
        DisplayName = string.Empty,
        MACAddress = string.Empty,
        Name = string.Empty,
        ConnectionType = string.IsNullOrEmpty(netClient) ? InterfaceConnectionType.BoardConnected : InterfaceConnectionType.NetConnected,
        IPAddress = netClient,
        Configuration =
          {
            [BoardIndex] = platformInfo.BoardIndex,
          },
      };

      return registerInfo;
    }

    /// <summary>
    /// Gets the creation information of a platform.
    /// </summary>
    /// <param name="regInfo">The platform information object.</param>
    /// <returns></returns>
    protected override IPlatformCreationInfo GetPlatformCreationInfo(IPlatformRegisterInfo regInfo)
    {
      PlatformCreationInfo creationInfo = new PlatformCreationInfo();

      // creation information are stored at registered information
      // remove these information afterwards
      object value;

      if (regInfo.Configuration.TryGetValue(BoardIndex, out value))
      {
        creationInfo.AddCreationInfo(BoardIndex, value);
        // The board index only travels from CreateRegisterInfo to the creation info. It is removed
        // here so it is not kept in the stored register configuration. A second call with the same
        // regInfo will not find it.
        regInfo.Configuration.Remove(BoardIndex);
      }

      // add basic information
      if (!string.IsNullOrEmpty(regInfo.SerialNumber) && uint.TryParse(regInfo.SerialNumber, out uint serialNumber))
      {
        creationInfo.AddCreationInfo("SerialNumber", serialNumber);
      }

      // A port address of zero counts as "not set" and is left out of the creation info.
      if (regInfo.PortAddress > 0)
      {
        creationInfo.AddCreationInfo("PortAddress", regInfo.PortAddress);
      }

      if (!string.IsNullOrEmpty(regInfo.BoardName))
      {
        creationInfo.AddCreationInfo("BoardName", regInfo.BoardName);
      }

      creationInfo.AddCreationInfo("ConnectionType", regInfo.ConnectionType);

      // get master access management
      IPlatformObjectAccessInternal accessInternal = this.PlatformObjectManager as IPlatformObjectAccessInternal;

      if (accessInternal != null)
      {
        ConnectionType connType = regInfo.ConnectionType == InterfaceConnectionType.NetConnected ? ConnectionType.NetConnected : ConnectionType.BoardConnected;
        IClibAccessManagement clibAccessManagement = accessInternal.GetMasterClibAccessManagement(connType);
        // Only the master access for the board's own connection type is asked for the host
        // application index. A net board gets the net-connected master's index.
        if (clibAccessManagement != null)
        {
          creationInfo.AddCreationInfo("HostApplicationIndex", clibAccessManagement.HostAppIndex);
        }
      }

      // necessary for devices connected via network connection
      if (!string.IsNullOrEmpty(regInfo.IPAddress))
      {
        creationInfo.AddCreationInfo("NetClient", regInfo.IPAddress);
      }

      // Returns null rather than an empty creation info. In practice ConnectionType is always
      // added, so the collection is never empty at this point.
      return creationInfo.CreationInfo.Any() ? creationInfo : null;
    }

    /// <summary>
    /// Gets the clib connection type.
    /// </summary>
    /// <param name="platformInfo">The information.</param>
    /// <returns>Returns the connection type.</returns>
    protected ConnectionType GetClibConnectionType(IPlatformRegisterInfo platformInfo)
    {
      // Every connection type other than board-connected is treated as net-connected.
      return (platformInfo.ConnectionType == InterfaceConnectionType.BoardConnected) ? ConnectionType.BoardConnected : ConnectionType.NetConnected;
    }

    /// <summary>
    /// Determines whether the platform is registered at the device driver.
    /// </summary>
    /// <param name="clibInfo">The clib information</param>
    /// <param name="platformInfo">The information.</param>
    /// <returns>
    /// <c>true</c> if the platform is registered at the device driver; otherwise, <c>false</c>.
    /// </returns>
    protected virtual bool IsRegisteredAtDeviceDriver(IPlatformRegisterInfo platformInfo, out IClibPlatformInfo clibInfo)
    {
      bool registered = false;
      clibInfo = null;

      IEnumerable<IClibPlatformInfo> dspPlatformInfos = null;

      ConnectionType connectionType = this.GetClibConnectionType(platformInfo);

      try
      {
        if (connectionType == ConnectionType.BoardConnected)
        {
          dspPlatformInfos = this.GetAvailablePlatformsFromClib(connectionType,
                       info => (string.Equals(info.SerialNumber.ToString(), platformInfo.SerialNumber)
          && (info.PortAddress == platformInfo.PortAddress)));
        }
        else
        {
          // check bus is net connected with network interface information
          using (ConnectionHelper helper = new ConnectionHelper(this.PlatformObjectManager, this.MessageWrapper))
          {
            // A net board is only looked up when its IP address maps to a known net box. Otherwise
            // the method returns false, and the caller registers the board as non-plug-and-play.
            if (helper.GetNetBoxIndex(platformInfo.IPAddress, out uint netBoxIndex))
            {
              dspPlatformInfos = this.GetAvailablePlatformsFromClib(connectionType,
                info => (string.Equals(info.SerialNumber.ToString(), platformInfo.SerialNumber)
                && (info.PortAddress == platformInfo.PortAddress)
                && (info.ExpansionInterfaceIndex == netBoxIndex)));
            }
          }
        }

        if (dspPlatformInfos != null)
        {
          // Count() runs the filtered query, and FirstOrDefault() runs it again. Both calls
          // therefore query the platform manager's list a second time.
          registered = dspPlatformInfos.Count() > 0;
          // When several driver entries match serial and port, only the first one is used as the
          // source for the register information.
          clibInfo = dspPlatformInfos.FirstOrDefault();
        }
      }
      catch (ClibAccessException ex)
      {
        this.MessageWrapper.Submit(new ClibError(ex.DspErrorCode));
      }

      return registered;
    }

    /// <summary>
    /// Creates the specified platform from the register information.
    /// </summary>
    /// <param name="platformInfo">The platform information to create from.</param>
    /// <returns></returns>
    protected override IPlatformObject ActivatePlatformInternal(IPlatformRegisterInfo platformInfo)
    {
      IPlatformObject newPlatform = null;
      IClibPlatformInfo clibInfo;

      // predefine an info object
      List<IPlatformRegisterInfo> infoObjects = new List<IPlatformRegisterInfo>();

      // detect if the hardware is known by the device driver (n-)available platforms
      if (this.IsRegisteredAtDeviceDriver(platformInfo, out clibInfo))
      {
        // create the register information
        PlatformRegisterInfo registerInfo = this.CreateRegisterInfo(clibInfo, platformInfo.IPAddress);

        // add name -> for new platform
        registerInfo.Name = platformInfo.Name;

        // add info object
        infoObjects.Add(registerInfo);

        // create new platform object
        newPlatform = this.CreatePlatformObjects(infoObjects, false).FirstOrDefault();
      }
      else
      {
        // register hardware as none plug&play
        IPlatformRegisterInfo info = this.RegisterPlatformsInternal(new[] { platformInfo })
          .FirstOrDefault();

        // compare serial number
        if (info != null && (string.IsNullOrEmpty(platformInfo.SerialNumber) || string.Equals(platformInfo.SerialNumber, info.SerialNumber)))
        {
          // add name -> for new platform
          info.Name = platformInfo.Name;

          // add info object
          infoObjects.Add(info);

          // create new platform object
          newPlatform = this.CreatePlatformObjects(infoObjects, false).FirstOrDefault();
        }
      }

      return newPlatform;
    }

    /// <summary>
    /// Resets the device driver by refreshing its interface connection for the connection type.
    /// </summary>
    /// <param name="connectionType">The connection type, where the device driver should be resetted.</param>
    public override void ResetDeviceDriver(InterfaceConnectionType connectionType)
    {
      ConnectionType driverType = connectionType == InterfaceConnectionType.NetConnected ? ConnectionType.NetConnected : ConnectionType.BoardConnected;
      using (ConnectionHelper helper = new ConnectionHelper(this.PlatformObjectManager, this.MessageWrapper, driverType))
      {
        helper.RefreshInterfaceConnection();
      }
    }

    /// <summary>
    /// Creates the register information comparer.
    /// </summary>
    /// <param name="mode">The PHS board assignment mode.</param>
    /// <returns></returns>
    protected override IEqualityComparer<IPlatformRegisterInfo> CreateRegisterInfoComparer(AssignmentMode mode)
    {
      return new PlatformRegisterInfoComparer(mode);
    }

    /// <summary>
    /// Creates the register information from the assignment information.
    /// </summary>
    /// <param name="assignment">The assignment information.</param>
    /// <returns></returns>
    protected override IPlatformRegisterInfo CreateRegisterInfoForAssignment(IAssignmentInfo assignment)
    {
      IPlatformRegisterInfo assignmentRegInfo = null;

      // check that we have a valid board name
      if (assignment.Mode == AssignmentMode.Static && string.IsNullOrEmpty(assignment.BoardName))
      {
        assignmentRegInfo = new PlatformRegisterInfo();

        // configuration
        assignmentRegInfo.PlatformType = this.ProvidedPlatformType.ToString();
        assignmentRegInfo.PortAddress = assignment.PortAddress;
        assignmentRegInfo.ConnectionType = assignment.ConnectionType;
        assignmentRegInfo.IPAddress = assignment.NetClient;
      }

      return assignmentRegInfo;
    }

    #endregion Overrides of BasePlatformSeeker
    #endregion Internal methods

    #region Members of BaseMessageObject

    /// <summary>
    /// Creates an instance of all common properties interface for a given platform manager.
    /// </summary>
    /// <param name="featureManager">The feature manager used for creating this instance.</param>
    /// <param name="configuration">The configuration used for creating this instance.</param>
    /// <returns><c>True</c>, if the initialization was successful, <c>False</c> otherwise.</returns>
    public override bool Create(object featureManager, object configuration)
    {
      bool success = base.Create(featureManager, configuration);

      if (success)
      {
        // Only these two PHS types get the extra DS230x detection. It is created after a
        // successful base Create, so it can use the message wrapper and the feature manager.
        if (platformType == PlatformType.PhsDug || platformType == PlatformType.PhsLight)
        {
          this.ds230xDetection = new DS230xDetection(this.MessageWrapper, this.FeatureManager, this);
        }
      }

      return success;
    }

    /// <summary>
    /// Performs the actual resource deletion.
    /// </summary>
    /// <param name="disposing">If true, disposes also managed resources.</param>
    protected override void Dispose(bool disposing)
    {
      // The non-short-circuit & evaluates both operands. The result equals &&, because both
      // operands are plain booleans.
      if (!this.Disposed & disposing)
      {
        if (this.ds230xDetection != null)
        {
          this.ds230xDetection.Dispose();
          // Cleared after disposal so a second Dispose call does not dispose the detection again.
          this.ds230xDetection = null;
        }
      }

      // call the base class
      base.Dispose(disposing);
    }

    #endregion Members of BaseMessageObject
  }
}
