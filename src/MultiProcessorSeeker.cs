namespace torneTec.PlatformManagement.PlatformSeekers
{
  using torneTec.InterfaceDefinitions.PlatformManagement;
  using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
  using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
  using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
  using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
  using torneTec.PlatformManagement.Automation;
  using torneTec.PlatformManagement.Foundation;
  using torneTec.PlatformManagement.Foundation.Utils;
  using torneTec.PlatformManagement.PlatformObjects;
  using torneTec.PlatformManagement.PlatformObjects.Messages;
  using torneTec.PlatformManagement.PlatformSeekers.Messages;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  public sealed class MultiProcessorSeeker : BasePlatformSeeker
  {
    public MultiProcessorSeeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
      : base(platformType, typeDescription, pom, name)
    {
    }

    protected override IPlatformCreationInfo GetPlatformCreationInfo(IPlatformRegisterInfo regInfo)
    {
      return null;
    }

    protected override bool SeekAvailablePlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
    {
      // NOP
      // There is no way to seek a non yet registered MP system
      return true;
    }

    protected override bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
    {
      IEnumerable<IPlatformRegisterInfo> mpRegInfos = this.RegisterInfoServer.RecentHardware.GetItems(new[] { PlatformType.MultiprocessorSystem }, true);
      mpRegInfos = mpRegInfos.Where(z => connectionTypes.Contains(z.ConnectionType));

      // Where never returns null. The Any check is what decides that there is nothing to restore.
      if (mpRegInfos == null || mpRegInfos.Any(x => x.Active) == false)
      {
        // Nothing to do, if the collection of former MP systems is empty or no MP system is set to active
        return true;
      }

      foreach (IPlatformRegisterInfo mpRegInfo in mpRegInfos.Where(x => x.Active))
      {
        // Check if MP system is already registered
        if (this.IsAlreadyRegistered(mpRegInfo))
        {
          continue;
        }

        PlatformType mpSystemType = this.GetMpSystemType(mpRegInfo);

        PhsPlatformSeeker phsSeeker = this.GetSeeker(mpSystemType) as PhsPlatformSeeker;
        if (phsSeeker == null)
        {
          continue;
        }

        List<string> processorNames = new List<string>();
        Dictionary<IPlatformRegisterInfo, IPlatformObject> mpTaskProcessors = new Dictionary<IPlatformRegisterInfo, IPlatformObject>();

        // A list that contains the register infos without an existing processor found
        List<IPlatformRegisterInfo> missingMpMembers = new List<IPlatformRegisterInfo>();

        // Deal with current processors
        foreach (IPlatformRegisterInfo mpMemberRegInfo in mpRegInfo.Children)
        {
          // The stored processor names are passed on, so names generated for replacement members
          // avoid them.
          processorNames.Add(mpMemberRegInfo.Configuration["ProcessorName"] as string);

          // Reset platform object
          mpTaskProcessors[mpMemberRegInfo] = null;

          IPlatformObject existingProc = this.PlatformObjectManager.GetRegisteredPlatforms(po =>
          {
            bool isMatch = false;
            if (po.ProvidedPlatformType == mpSystemType && po is IPlatformInformation platformInfo)
            {
              InterfaceConnectionType connectionType = (InterfaceConnectionType)platformInfo.GetPlatformInformation(PlatformInformation.ConnectionType);
              int portAddress = (int)platformInfo.GetPlatformInformation(PlatformInformation.PortAddress);
              // A member matches an existing processor only by connection type, port address and
              // serial number together. The serial number is compared as decimal text.
              uint serialNumber = (uint)platformInfo.GetPlatformInformation(PlatformInformation.SerialNumber);
              isMatch = connectionType == mpMemberRegInfo.ConnectionType
                        && portAddress == mpMemberRegInfo.PortAddress
                        && string.Equals(serialNumber.ToString(), mpMemberRegInfo.SerialNumber);
            }

            return isMatch;
          }).FirstOrDefault();

          if (existingProc != null)
          {
            // processor was already registered by PlatformSeeker
            mpTaskProcessors[mpMemberRegInfo] = existingProc;
          }
          else
          {
            missingMpMembers.Add(mpMemberRegInfo);
          }
        }

        // Try to find all other missing processors (the porta addresses of the mp member have changed since the
        // last registration of the mp system)
        if (missingMpMembers.Any())
        {
          // Try to seek dedicated port addresses by providing platforms
          IOrderedEnumerable<IPlatformRegisterInfo> missingPlatforms = missingMpMembers.OrderBy(x => x.PortAddress);
          // Members not found above are searched again by their port addresses. Results are
          // matched back by port address only.
          IEnumerable<IPlatformObject> seekedPlatforms = phsSeeker.RegisterPlatforms(missingPlatforms);

          // Assign a new platform object to all entries in "mptaskprocessors" that is still null.
          if (seekedPlatforms != null)
          {
            foreach (IPlatformRegisterInfo info in missingPlatforms)
            {
              IPlatformObject platform = seekedPlatforms.FirstOrDefault(
                x => x is IPlatformInformation platformInfo && (int)platformInfo.GetPlatformInformation(PlatformInformation.PortAddress) == info.PortAddress);

              if (platform != null)
              {
                mpTaskProcessors[info] = platform;
              }
            }
          }
        }

        // If one processor is missing we break
        if (mpTaskProcessors.Values.Any(x => x == null || !x.IsAssignablePlatform(this.FeatureManager)))
        {
          this.MessageWrapper.SubmitAndForget(new ErrorMpMemberUnavailable());
          continue;
        }

        // Check if we have at least one MC board in the MP mode where multiple cores are available
        if (mpTaskProcessors.Values.Any(x => x is IMCInformation && (x as IMCInformation).GetNumberOfAvailableCores() > 1))
        {
          HashSet<int> proposedPortAddresses = new HashSet<int>();
          HashSet<int> involvedPortAddresses = new HashSet<int>();
          // The cast to IMCInformation only runs after the null and assignability check above has
          // passed for all values. A value that is not an IMCInformation is left out.
          foreach (var platform in mpTaskProcessors.Values.Where(x => (x as IMCInformation)?.GetNumberOfAvailableCores() > 0).Cast<IMCInformation>())
          {
            int portAddress = (int)(platform as IPlatformInformation).GetPlatformInformation(PlatformInformation.PortAddress);
            involvedPortAddresses.Add(portAddress);

            long numberOfAvailableCores = platform.GetNumberOfAvailableCores();
            long currentCoreNumber = platform.GetCurrentCoreNumber();
            for (long i = 0; i < numberOfAvailableCores; i++)
            {
              if (i != currentCoreNumber)
              {
                // Each available core other than the current one yields a port address 16 apart
                // per core step. Example: port 0x20, current core 1 of 3 gives 0x10 (core 0) and
                // 0x30 (core 2).
                long target = ((i - currentCoreNumber) * 16) + portAddress;
                proposedPortAddresses.Add(Convert.ToInt32(target));
              }
            }
          }

          // Every derived port address must belong to a processor that is part of this system. One
          // that points outside the member set rejects the system silently, with no message.
          if (proposedPortAddresses.Any(x => involvedPortAddresses.Contains(x) == false))
          {
            // Reject registration of MP system in case that proposed port addresses are already taken
            continue;
          }
        }

        // A failed virtual topology check only warns and does not stop registration.
        if (!this.PerformVirtualTopologyCheck(mpRegInfo, mpTaskProcessors.Values))
        {
          this.MessageWrapper.SubmitAndForget(new WarningTopologyCheck());
        }

        Dictionary<IPlatformRegisterInfo, IPlatformObject> registeredProcessorsDict = new Dictionary<IPlatformRegisterInfo, IPlatformObject>();
        IOrderedEnumerable<IPlatformObject> mpMemberPlatforms = mpTaskProcessors.Values.OrderBy(x => (int)(x as IPlatformInformation).GetPlatformInformation(PlatformInformation.PortAddress));
        IPlatformRegisterInfo finalMpRegInfo = this.CreateFinalMpRegisterInfo(mpRegInfo, mpMemberPlatforms, processorNames, registeredProcessorsDict);

        IPlatformObject mpPlatform = (this.PlatformObjectManager as IPlatformObjectAccessInternal).CreateNamedPlatform(
                                          PlatformType.MultiprocessorSystem,
                                          null,
                                          finalMpRegInfo.Name);

        IMPConfiguration mpConfig = mpPlatform as IMPConfiguration;

        // Now insert the final platforms into the MP object
        foreach (IPlatformRegisterInfo regInfo in registeredProcessorsDict.Keys)
        {
          IPlatformObject platform = registeredProcessorsDict[regInfo];
          (this.PlatformObjectManager as IPlatformObjectAccessInternal).TransformPlatforms(null, platform);
          mpConfig.Platforms.Insert(platform);
        }

        // As in RegisterMpPlatform, member infos are removed and kept only as children of the
        // final system info.
        this.RegisterInfoServer.RemoveRegisterInfo(registeredProcessorsDict.Keys, false);

        // Use the final MP register info 
        (mpPlatform as IPlatformRegister).Register(finalMpRegInfo);
        this.RegisterInfoServer.AddRegisterInfo(new[] { finalMpRegInfo });

        if (mpPlatform != null)
        {
          this.FirePlatformRegistered(new List<IPlatformObject> { mpPlatform });
        }
      }

      return true;
    }

    protected override IEnumerable<IPlatformRegisterInfo> RegisterPlatformsInternal(IEnumerable<IPlatformRegisterInfo> platformRegInfo)
    {
      // NOP
      return null;
    }

    public override void ResetDeviceDriver(InterfaceConnectionType connectionType)
    {
      // Reset PHS device driver
      if (this.GetSeeker(PlatformType.ProcessorHardwareSet) is PhsPlatformSeeker phsSeeker)
      {
        phsSeeker.ResetDeviceDriver(connectionType);
      }
    }

    public override bool CheckRefreshPlatformConnection(IEnumerable<InterfaceConnectionType> connectionTypes)
    {
      if (this.GetSeeker(PlatformType.ProcessorHardwareSet) is PhsPlatformSeeker phsSeeker)
      {
        return phsSeeker.CheckRefreshPlatformConnection(connectionTypes);
      }

      return true;
    }

    public override IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
    {
      // A null input gives null, and so does a result where nothing was registered. Callers must
      // test for null rather than for empty.
      if (platformRegInfos == null)
      {
        return null;
      }

      // IMPORTANT: Obviously we loop through register info list, after going through the list the info will be obsolete.

      List<IPlatformRegisterInfo> infoCopies = new List<IPlatformRegisterInfo>();
      // Registration works on copies, so changes made during the loop (connection type, name,
      // children) never reach the caller's register infos.
      platformRegInfos.ToList().ForEach(x => infoCopies.Add(PlatformRegisterInfo.Create(x)));

      List<IPlatformObject> registeredPlatforms = null;

      foreach (IPlatformRegisterInfo regInfo in infoCopies)
      {
        if (this.IsAlreadyRegistered(regInfo))
        {
          // An already registered system submits a message and is skipped. The other infos are
          // still processed.
          this.MessageWrapper.Submit(new PlatformAlreadyRegisteredType("Multiprocessor System"));
        }
        else
        {
          IPlatformObject registeredPlatform = this.RegisterMpPlatform(regInfo);

          if (registeredPlatform != null)
          {
            if (registeredPlatforms == null)
            {
              registeredPlatforms = new List<IPlatformObject>();
            }

            registeredPlatforms.Add(registeredPlatform);
          }
        }
      }

      if (registeredPlatforms != null)
      {
        this.FirePlatformRegistered(registeredPlatforms);
      }

      return registeredPlatforms;
    }

    private IPlatformObject RegisterMpPlatform(IPlatformRegisterInfo regInfo)
    {
      // Every check below assumes at least one child, because First is used on the children.
      if (regInfo.Children.Any() == false)
      {
        this.MessageWrapper.SubmitAndForget(new ErrorNoMpMembers());
        return null;
      }

      PlatformType mpSystemType = this.GetMpSystemType(regInfo);

      // Case: MPS member type does not match supported type
      if (regInfo.Children.Any(x => x.PlatformType != mpSystemType.ToString()))
      {
        this.MessageWrapper.SubmitAndForget(new ErrorDifferentTypes());
        return null;
      }

      HashSet<int> portAddresses = new HashSet<int>();

      // Case: port addresses of child infos overlap.
      foreach (IPlatformRegisterInfo info in regInfo.Children)
      {
        // HashSet.Add returns false for a repeated port address, so the first duplicate stops
        // registration.
        if (!portAddresses.Add(info.PortAddress))
        {
          this.MessageWrapper.SubmitAndForget(new ErrorDuplicatePortAddress());
          return null;
        }
      }

      // Determine the seeker sub-ordinated
      PhsPlatformSeeker seeker = this.PlatformObjectManager.GetPlatformObjects(
                                  PlatformObjectType.ConfigurationProvider,
                                  po => po.ProvidedPlatformType == mpSystemType)
                                  .FirstOrDefault() as PhsPlatformSeeker;

      if (seeker == null)
      {
        this.MessageWrapper.SubmitAndForget(new ErrorNoSeekerFound(mpSystemType.ToString()));
        return null;
      }

      // Check: every child has a processor name given
      if (regInfo.Children.Any(x => !x.Configuration.ContainsKey("ProcessorName")))
      {
        this.MessageWrapper.SubmitAndForget(new ErrorNoProcessorName());
        return null;
      }

      // Check: no duplicate processor names
      {
        // Processor names are compared case-insensitively. A duplicate that differs only in case
        // leaves fewer names than children.
        HashSet<string> names = new HashSet<string>(new StringEqualityComparer(true));
        regInfo.Children.ToList().ForEach(x => names.Add(x.Configuration["ProcessorName"] as string));

        if (names.Count != regInfo.Children.Count())
        {
          this.MessageWrapper.SubmitAndForget(new ErrorDuplicateProcessorNames());
          return null;
        }

        // Check: use only valid processor names
        if (names.Any(x => !ProcessorNameGenerator.IsValidProcessorName(x)))
        {
          this.MessageWrapper.SubmitAndForget(new ErrorInvalidProcessorNames());
          return null;
        }
      }

      InterfaceConnectionType globalConnectionType = regInfo.ConnectionType;

      // Check 2: All the MP members must have the same connection type as the information set have.
      if (regInfo.Children.Any(x => x.ConnectionType != globalConnectionType))
      {
        this.MessageWrapper.SubmitAndForget(new DifferntConnectionTypeError());
      }

      // From here on, failures call Cleanup on the helper to undo member registrations done in
      // step 1. Some return paths below return without calling it.
      using (PostRegCleanupHelper registerCleanup = new PostRegCleanupHelper(regInfo.Children.First().ConnectionType, this.PlatformObjectManager, this.MessageWrapper))
      {
        List<string> processorNames = new List<string>();
        List<IPlatformRegisterInfo> newMpRegInfos = new List<IPlatformRegisterInfo>();
        List<IPlatformRegisterInfo> mpMembersAlreadyRegistered = new List<IPlatformRegisterInfo>();
        SimpleRegisterInfoComparer comparer = new SimpleRegisterInfoComparer();

        foreach (IPlatformRegisterInfo info in regInfo.Children)
        {
          // Set the current connection type for each MP member info just to be sure
          info.ConnectionType = globalConnectionType;

          processorNames.Add(info.Configuration["ProcessorName"] as string);
          IPlatformRegisterInfo existingInfo = this.RegisterInfoServer.RegisteredPlatforms.FirstOrDefault(x => comparer.Equals(x, info));

          if (existingInfo == null)
          {
            newMpRegInfos.Add(info);
          }
          else
          {
            mpMembersAlreadyRegistered.Add(existingInfo);
          }
        }

        List<IPlatformObject> mpMemberPlatforms = new List<IPlatformObject>();

        /************************************************/
        // STEP 1:
        // Case: new MP members were found, those need to be registered first
        if (newMpRegInfos.Any())
        {
          // New members are registered in ascending port address order.
          IOrderedEnumerable<IPlatformRegisterInfo> newMpRegInfosOrdered = newMpRegInfos.OrderBy(x => x.PortAddress);
          IEnumerable<IPlatformObject> registered = seeker.RegisterPlatforms(newMpRegInfosOrdered);

          // Check for successful registration
          if (registered != null)
          {
            bool regAllSucessFul = true;
            IEnumerable<IPlatformRegister> newlyCreatedPlatforms = registered.Cast<IPlatformRegister>();

            IPlatformRegisterInfo infoTypeReference = newMpRegInfosOrdered.FirstOrDefault(x => x != null);
            // Network hardware members can report the same port address. Any port address held by
            // more than one new platform aborts registration and lists the ports in hex, for
            // example "0x10, 0x20".
            if (infoTypeReference?.ConnectionType == InterfaceConnectionType.NetworkHardware)
            {
              // special check all possible provider platform port addresses are used
              List<int> usedInputPorts = new List<int>();
              newlyCreatedPlatforms.ToList().ForEach(item => usedInputPorts.Add(item.RegisterInfo.PortAddress));

              IDictionary<int, int> groupedPorts = usedInputPorts.GroupBy(item => item).ToDictionary(x => x.Key, x => x.Count());
              if (groupedPorts.Any(item => item.Value > 1))
              {
                string overlappingPorts = string.Empty;

                foreach (var item in groupedPorts.Where(item => item.Value > 1))
                {
                  overlappingPorts = string.IsNullOrEmpty(overlappingPorts) ? $"0x{item.Key:X}" : overlappingPorts + ", " + $"0x{item.Key:X}";
                }

                this.MessageWrapper.SubmitAndForget(new ErrorOverlappingPortAddressesOnMpRegistration(overlappingPorts));
                registerCleanup.Cleanup();
                return null;
              }
            }

            foreach (IPlatformRegisterInfo info in newMpRegInfosOrdered)
            {
              // A member counts as registered only if some created platform reports its requested
              // port address. A seeker that moved a board to another port fails the whole system.
              regAllSucessFul &= newlyCreatedPlatforms.Any(x => x.RegisterInfo.PortAddress == info.PortAddress);
            }

            if (!regAllSucessFul)
            {
              this.MessageWrapper.SubmitAndForget(new FailedRegisterMpSystem());
              registerCleanup.Cleanup();
              return null;
            }

            // Add processor platform objects to local list of MP members
            mpMemberPlatforms.AddRange(registered);
          }
          else
          {
            this.MessageWrapper.SubmitAndForget(new FailedRegisterMpSystem());
            return null;
          }
        }

        // Get the platform objects of the MP members that were already registered before
        IEnumerable<IPlatformObject> platformObjects = this.PlatformObjectManager.GetRegisteredPlatforms(
                                                       po => mpMembersAlreadyRegistered.Any(x => x.Name == po.PoName));

        // Check: at least on MP member was already registered or new member registration was successful
        if (platformObjects != null)
        {
          bool regAllSucessful = true;
          IEnumerable<IPlatformRegister> registeredPlatforms = platformObjects.Cast<IPlatformRegister>();

          // Check whether at least one already registered MP member has changed its port address
          // If yes, we cannot reuse the already registered MPS
          foreach (IPlatformRegisterInfo info in mpMembersAlreadyRegistered)
          {
            // An already registered member whose stored port address differs from the requested
            // one cannot be reused, so the system is not built.
            regAllSucessful &= registeredPlatforms.Any(x => x.RegisterInfo.PortAddress == info.PortAddress);
          }

          if (!regAllSucessful)
          {
            this.MessageWrapper.SubmitAndForget(new FailedRegisterMpSystem());
            return null;
          }

          mpMemberPlatforms.AddRange(platformObjects);
        }
        else if (mpMembersAlreadyRegistered.Count > 0)
        {
          this.MessageWrapper.SubmitAndForget(new FailedRegisterMpSystem());
          return null;
        }

        /************************************************/
        // Note: Step 1.5
        // Special case: if any of the registered members is a provider for an I/O board in MP mode
        // and one or more of its slave boards is missing with respect to its port address, we need to
        // seek those port addresses (without changed port address), too.

        IEnumerable<IPlatformObject> mcBoardPlatforms = platformObjects.Where(x => x is IMCInformation && (x as IMCInformation).InstanceIsMCDevice());
        if (mcBoardPlatforms.Any())
        {
          HashSet<long> missingMcportAddresses = new HashSet<long>();

          foreach (var platform in mcBoardPlatforms)
          {
            IMCInformation mcBoard = platform as IMCInformation;
            long numberOfAvailableCores = mcBoard.GetNumberOfAvailableCores();
            long currentCoreNumber = mcBoard.GetCurrentCoreNumber();
            int portAddress = (int)(platform as IPlatformInformation).GetPlatformInformation(PlatformInformation.PortAddress);
            for (long i = 0; i < numberOfAvailableCores; i++)
            {
              if (i != currentCoreNumber)
              {
                // This is the same core-to-port mapping as in SeekRecentPlatforms: the step is 16
                // per core offset from the current core's port. Targets that no member of this
                // system already holds are collected and looked up below.
                long target = ((i - currentCoreNumber) * 16) + portAddress;
                if (!mpMemberPlatforms.Any(x => target == (int)(x as IPlatformInformation).GetPlatformInformation(PlatformInformation.PortAddress)))
                {
                  missingMcportAddresses.Add(target);
                }
              }
            }
          }

          // The extra boards must have the same connection type as the system. A board on another
          // interface with the same port address is not a slave of this MC board.
          IEnumerable<IPlatformObject> addPlatforms = this.PlatformObjectManager.GetRegisteredPlatforms(po =>
          {
            bool isSearchedObject = false;
            if (po is IPlatformInformation info && info.HasPlatformInformation(PlatformInformation.PortAddress)
               && (InterfaceConnectionType)info.GetPlatformInformation(PlatformInformation.ConnectionType) == globalConnectionType)
            {
              int portAdd = (int)info.GetPlatformInformation(PlatformInformation.PortAddress);
              isSearchedObject = missingMcportAddresses.Contains(portAdd);
            }

            return isSearchedObject;
          });

          mpMemberPlatforms.AddRange(addPlatforms);
        }

        // Check: have all MP members a valid assignment info?
        if (mpMemberPlatforms.Any(x => !x.IsAssignablePlatform(this.FeatureManager)))
        {
          this.MessageWrapper.SubmitAndForget(new ErrorMpMemberUnavailable());
          return null;
        }

        /***********************************************/
        // "mpMemberPlatforms" now contains all MP members
        // Next step: make a final MP register info now without any "connecttoidle" element information
        Dictionary<IPlatformRegisterInfo, IPlatformObject> registeredProcessorsDict = new Dictionary<IPlatformRegisterInfo, IPlatformObject>();
        IOrderedEnumerable<IPlatformObject> mpMemberPlatformsOrdered = mpMemberPlatforms.OrderBy(x => (int)(x as IPlatformInformation).GetPlatformInformation(PlatformInformation.PortAddress));
        IPlatformRegisterInfo finalMpRegInfo = this.CreateFinalMpRegisterInfo(regInfo, mpMemberPlatformsOrdered, processorNames, registeredProcessorsDict);

        // Check 2: fix name
        IPlatformRegisterInfo recentHardware = this.RegisterInfoServer.RecentHardware.GetItems(null, false).FirstOrDefault(x => this.RegisterInfoServer.Comparer.Equals(x, finalMpRegInfo));

        if (recentHardware != null)
        {
          // Ok, the recently used MP system, implying exact those MP members, exists in the recent HW list
          if (!string.IsNullOrEmpty(finalMpRegInfo.Name) && finalMpRegInfo.Name != recentHardware.Name)
          {
            this.MessageWrapper.SubmitAndForget(new WarningIdenticalMpExistingInRecentHW(finalMpRegInfo.Name));
          }

          // We use the name that is stored in recently used hardware
          finalMpRegInfo.Name = recentHardware.Name;
        }
        else
        {
          // OK, the exact MP system is not part of the recent hardware list
          ArrayList usedNames = new ArrayList(this.GetRecentNames(null));
          if (usedNames.Contains(finalMpRegInfo.Name))
          {
            this.MessageWrapper.SubmitAndForget(new WarningMpNameInUseRegisterWithDefault(finalMpRegInfo.Name));
          }

          // With no recent match, an empty name or one used by recent hardware is replaced by a
          // generated default that is not in the recent names.
          if (string.IsNullOrEmpty(finalMpRegInfo.Name) || usedNames.Contains(finalMpRegInfo.Name))
          {
            string defaultName = this.PlatformNameServer.CreateTemporaryPlatformName(
                                      this.DefaultPlatformName,
                                      s => !usedNames.Contains(s));
            finalMpRegInfo.Name = defaultName;
          }
        }

        IPlatformObject mpPlatform = (this.PlatformObjectManager as IPlatformObjectAccessInternal).CreateNamedPlatform(
                                          PlatformType.MultiprocessorSystem,
                                          null,
                                          finalMpRegInfo.Name);

        IMPConfiguration mpConfig = mpPlatform as IMPConfiguration;
        if (mpPlatform == null)
        {
          registerCleanup.Cleanup();
          return null;
        }
        else
        {
          // Now insert the final platforms into the MP object
          foreach (IPlatformRegisterInfo regInfo1 in registeredProcessorsDict.Keys)
          {
            IPlatformObject platform = registeredProcessorsDict[regInfo1];
            (this.PlatformObjectManager as IPlatformObjectAccessInternal).TransformPlatforms(null, platform);
            mpConfig.Platforms.Insert(platform);
          }
        }

        // Member register infos are removed on their own and registered again only as children of
        // the final system info. The member objects now live inside the MP object.
        this.RegisterInfoServer.RemoveRegisterInfo(registeredProcessorsDict.Keys, false);

        // Use the final MP register info 
        (mpPlatform as IPlatformRegister).Register(finalMpRegInfo);
        this.RegisterInfoServer.AddRegisterInfo(new[] { finalMpRegInfo });

        // Perform a topology check or not
        this.PerformTopologyCheck(regInfo, mpPlatform);

        return mpPlatform;
      }
    }

    private PlatformType GetMpSystemType(IPlatformRegisterInfo regInfo)
    {
      // The system type is taken from the first member, so a system with no children throws. An
      // unknown type name makes Enum.Parse throw.
      string mpSystemTypeStr = regInfo.Children.First().PlatformType;
      PlatformType mpSystemType = (PlatformType)Enum.Parse(typeof(PlatformType), mpSystemTypeStr);

      return mpSystemType;
    }

    protected override bool IsAlreadyRegistered(IPlatformRegisterInfo platformInfo)
    {
      IPlatformRegisterInfo bestMatchInfo = null;

      // Filter registered platforms to only those with matching platform type
      IEnumerable<IPlatformRegisterInfo> tempRegInfo = this.RegisterInfoServer.RegisteredPlatforms.Where(x => Equals(platformInfo.PlatformType, x.PlatformType));

      // Where never returns null, so the comparer always runs over the filtered items.
      if (tempRegInfo != null)
      {
        // Set up a comparer object defining what constitutes a match
        MpPlatformRegisterInfoComparer comparer = new MpPlatformRegisterInfoComparer();
        bestMatchInfo = tempRegInfo.FirstOrDefault(x => comparer.Equals(x, platformInfo));
      }

      return bestMatchInfo != null;
    }

    private IPlatformRegisterInfo CreateFinalMpRegisterInfo(
                                IPlatformRegisterInfo formerMpRegInfo,
                                IEnumerable<IPlatformObject> registeredMpMembers,
                                List<string> processorNames,
                                Dictionary<IPlatformRegisterInfo, IPlatformObject> mpMembers)
    {
      // The new info copies the former one without its children. Children are rebuilt from the
      // live platforms in port address order, so member order always follows the port address.
      PlatformRegisterInfo regInfo = PlatformRegisterInfo.Create(formerMpRegInfo);
      regInfo.RemoveAllChildren();

      foreach (IPlatformObject po in registeredMpMembers.OrderBy(x => (int)(x as IPlatformInformation).GetPlatformInformation(PlatformInformation.PortAddress)))
      {
        string processorName = string.Empty;
        IPlatformRegisterInfo regInfoInner = PlatformRegisterInfo.Create((po as IPlatformRegister).RegisterInfo);
        // A member keeps its former processor name when its port address matches a former child.
        // Otherwise it gets a generated name that is not already in processorNames, compared
        // case-insensitively. The new name is appended, so later members avoid it too.
        IPlatformRegisterInfo formerRegInfo = formerMpRegInfo.Children.FirstOrDefault(x => x.PortAddress == regInfoInner.PortAddress);

        // Generate a new processor name based on the former one
        if (formerRegInfo != null)
        {
          processorName = formerRegInfo.Configuration["ProcessorName"] as string;
        }
        else
        {
          // The generator gets 0 as its start value and a predicate that rejects names already
          // taken.
          processorName = ProcessorNameGenerator.GetProcessorName(0, name => processorNames.Contains(name, new StringEqualityComparer(true)));
          processorNames.Add(processorName);
        }

        regInfoInner.Configuration["ProcessorName"] = processorName;

        regInfo.AddChild(regInfoInner);
        mpMembers[regInfoInner] = po;
      }

      return regInfo;
    }

    private bool PerformVirtualTopologyCheck(IPlatformRegisterInfo mpRegInfo, IEnumerable<IPlatformObject> mpMemberPlatforms)
    {
      bool ok = true;
      if (mpRegInfo.Configuration.TryGetValue("EnableTopologyCheck", out object concreteValue))
      {
        bool enableTopologyCheck = false;
        if (concreteValue is int)
        {
          // The flag may be stored as an int or as a numeric string. Any non-zero value enables
          // the check. A non-numeric string makes int.Parse throw, and other types leave the check
          // off.
          enableTopologyCheck = Convert.ToBoolean((int)concreteValue);
        }
        else if (concreteValue is string)
        {
          enableTopologyCheck = Convert.ToBoolean(int.Parse(concreteValue as string));
        }

        if (enableTopologyCheck)
        {
          ok = MPTopologyHelper.CheckMPTopology(mpMemberPlatforms);
        }
      }

      return ok;
    }

    private void PerformTopologyCheck(IPlatformRegisterInfo mpRegInfo, IPlatformObject mpPlatform)
    {
      if (mpRegInfo.Configuration.TryGetValue("EnableTopologyCheck", out object concreteValue))
      {
        bool enableTopologyCheck = false;
        if (concreteValue is int)
        {
          enableTopologyCheck = Convert.ToBoolean((int)concreteValue);
        }
        else if (concreteValue is string)
        {
          enableTopologyCheck = Convert.ToBoolean(int.Parse(concreteValue as string));
        }

        // The flag is copied onto the MP configuration even when it is false, so the object
        // reflects the stored setting.
        if ((mpPlatform is IMPConfiguration mpConfig))
        {
          mpConfig.TopologyCheckEnabled = enableTopologyCheck;

          if (enableTopologyCheck)
          {
            mpConfig.CheckMpTopology();
          }
        }
      }
    }

    protected override IPlatformObject ApplyPlatformAssignment(IAssignmentInfo oldAssignmentInfo, IPlatformObject platform)
    {
      IPlatformObject assignedPlatform = null;

      IPlatformAssignment ap = platform as IPlatformAssignment;

      IAssignmentInfo newAssignmentInfo = ap?.AssignmentInfo;

      if (newAssignmentInfo != null)
      {
        InterfaceConnectionType mpSystemConnectionType = newAssignmentInfo.ConnectionType;

        // A mix of connection types between the system and its members is not assignable, and no
        // platform is set.
        if (newAssignmentInfo.Children.Where(x => x.ConnectionType != mpSystemConnectionType).Count() > 0)
        {
          // nop, if a RT platform is assigned within network hardware model or vice versa
          return assignedPlatform;
        }

        List<IPlatformObject> assignablePlatforms = new List<IPlatformObject>();
        this.GetAssignableMpPlatforms(newAssignmentInfo, assignablePlatforms);

        // Get first MP system that is fully compatible & assignable to this MP register info
        assignedPlatform = assignablePlatforms.FirstOrDefault();

        if (assignedPlatform == null && newAssignmentInfo.Mode == AssignmentMode.PortAddressMode && newAssignmentInfo.Children.Count() > 0)
        {
          // All registrations tried for the assignment run in one transaction. It commits only the
          // platform that was found and cancels otherwise.
          using (TransactionHelper transaction = new TransactionHelper(this.FeatureManager as ITransactionState, TransactionType.PLATFORM_ASSIGNMENT))
          {
            if (transaction.StartTransaction())
            {
              IPlatformRegisterInfo mpRegInfo = this.CreateRegisterInfoForAssignment(newAssignmentInfo);

              // Introduce comparer that check whether the recent MP system for specific connection type and
              // platform type does not have more MP members than the assignment info.
              SimpleRegisterInfoComparer comparer = new SimpleRegisterInfoComparer();
              // Only recent systems that have at least as many members, the same connection type
              // and the same member type are candidates. A candidate must contain every requested
              // member, and smaller systems are tried first.
              IEnumerable<IPlatformRegisterInfo> recentHwInfos = this.RegisterInfoServer.RecentHardware.GetItems(new[] { this.ProvidedPlatformType }, false).Where(
                                                                 x => x.ConnectionType == mpRegInfo.ConnectionType
                                                                    && x.Children.Count() >= mpRegInfo.Children.Count()
                                                                    && x.Children.First().PlatformType == mpRegInfo.Children.First().PlatformType);

              List<IPlatformRegisterInfo> platformsToRegister = new List<IPlatformRegisterInfo>();
              recentHwInfos.OrderBy(a => a.Children.Count()).ToList().ForEach(
                                                             x =>
                                                             {
                                                               if (mpRegInfo.Children.All(y => x.Children.Any(z => comparer.Equals(z, y))))
                                                               {
                                                                 platformsToRegister.Add(x);
                                                               }
                                                             });

              // and finally add our provided register info in order to get a match
              platformsToRegister.Add(mpRegInfo);
              foreach (IPlatformRegisterInfo rinfo in platformsToRegister)
              {
                IEnumerable<IPlatformObject> newPo = this.RegisterPlatforms(new[] { rinfo });
                if (newPo != null && newPo.Any())
                {
                  assignedPlatform = newPo.FirstOrDefault();
                  break;
                }
              }

              if (assignedPlatform != null)
              {
                transaction.FinishTransaction(new[] { assignedPlatform.PoName }, null);
              }
              else
              {
                transaction.CancelTransaction();
              }
            }
          }
        }

        if (platform is IPlatformAssignment2 ap2)
        {
          ap2.SetAssignedPlatform(assignedPlatform);
        }
      }

      return assignedPlatform;
    }

    private void GetAssignableMpPlatforms(IAssignmentInfo newAssignmentInfo, List<IPlatformObject> assignablePlatforms)
    {
      // Looking for MPS and all of its corresponding MP members
      string mpSystemType = newAssignmentInfo.Children.FirstOrDefault() == null ? string.Empty : newAssignmentInfo.Children.First().PlatformType.ToString();
      IEnumerable<IPlatformRegisterInfo> mpInfos = this.PlatformObjectManager.PlatformRegisterInfoServer.RegisteredPlatforms.Where(
                                                   x => x.PlatformType == PlatformType.MultiprocessorSystem.ToString()
                                                     && x.Children.Count() >= newAssignmentInfo.Children.Count()
                                                     && (newAssignmentInfo.Mode == AssignmentMode.SerialNumberMode ? true : x.ConnectionType == newAssignmentInfo.ConnectionType)
                                                     && (x.Children.First().PlatformType == mpSystemType || string.IsNullOrEmpty(mpSystemType)));

      MpMemberAssignmentRegisterInfoComparer comparer = new MpMemberAssignmentRegisterInfoComparer(newAssignmentInfo.Mode);

      // Generate register info for assignable platforms
      IPlatformRegisterInfo assignableMpInfo = this.CreateRegisterInfoForAssignment(newAssignmentInfo);

      List<IPlatformRegisterInfo> assignableMembers = new List<IPlatformRegisterInfo>();
      List<IPlatformRegisterInfo> registeredMembers = new List<IPlatformRegisterInfo>();

      // The two member lists are refilled for every candidate and emptied after it. After a
      // match the assignment list is already empty, because every pair was removed.
      foreach (IPlatformRegisterInfo registeredMpInfo in mpInfos)
      {
        // Combine list of both MP processors
        assignableMembers.AddRange(assignableMpInfo.Children);
        registeredMembers.AddRange(registeredMpInfo.Children);

        // Compare register infos and remove complete match
        foreach (IPlatformRegisterInfo memberInfo in assignableMpInfo.Children)
        {
          // Each registered member matches at most one assignment member, because a matched member
          // is removed. Duplicate assignment members therefore need duplicate registered members.
          IPlatformRegisterInfo foundMember = registeredMembers.FirstOrDefault(x => comparer.Equals(x, memberInfo));

          if (foundMember != null)
          {
            registeredMembers.Remove(foundMember);
            assignableMembers.Remove(memberInfo);
          }
        }

        // If nothing remains the MP system itself is a match here
        if (assignableMembers.Count == 0)
        {
          registeredMembers.Clear();
          // It is assumed, that register infos can be applied to different platforms, so search for applicable platform register infos
          if (assignableMpInfo.Children.Count() > 0)
          {
            assignablePlatforms.AddRange(this.PlatformObjectManager.GetRegisteredPlatforms(
                                       po => po.PoName == registeredMpInfo.Name && po.IsAssignablePlatform(this.FeatureManager)));
          }
          else
          {
            // Special case: A parent MP system may be a compatible platform which register info has no children.
            // This may happen when MP system is registered w/o MPS members
            // due to user or hardware constraints, as this parent platform has not children it must have
            // the same name as the MP assignment is applied to
            assignablePlatforms.AddRange(this.PlatformObjectManager.GetRegisteredPlatforms(
                                                             po => po.PoName == registeredMpInfo.Name
                                                              && registeredMpInfo.Name == newAssignmentInfo.BoardName
                                                              && po.IsAssignablePlatform(this.FeatureManager)));
          }
        }
        else
        {
          registeredMembers.Clear();
          assignableMembers.Clear();
        }
      }
    }

    protected override IPlatformObject ActivatePlatformInternal(IPlatformRegisterInfo platformInfo)
    {
      IPlatformObject platform = null;

      PlatformType mpSystemType = GetMpSystemType(platformInfo);

      IPlatformSeekerInternal seeker = this.PlatformObjectManager.GetPlatformObjects(
                                                 PlatformObjectType.ConfigurationProvider,
                                                 po => po.ProvidedPlatformType == mpSystemType)
                                                 .FirstOrDefault() as IPlatformSeekerInternal;
      if (seeker == null)
      {
        this.MessageWrapper.SubmitAndForget(new ErrorNoSeekerFound(mpSystemType.ToString()));
        return platform;
      }

      Dictionary<IPlatformRegisterInfo, IPlatformObject> processorDict = new Dictionary<IPlatformRegisterInfo, IPlatformObject>();

      // Create the platforms that are sub-ordinates to this MP system
      foreach (IPlatformRegisterInfo regInfo in platformInfo.Children)
      {
        IPlatformObject childPlatform = seeker.ActivatePlatform(regInfo);
        processorDict[regInfo] = childPlatform;
      }

      // The system is built only if every member was activated and is assignable. Otherwise
      // members already activated are left as they are and null is returned.
      if (processorDict.Values.All(x => x != null && x.IsAssignablePlatform(this.FeatureManager)))
      {
        // Create the platform object
        platform = (this.PlatformObjectManager as IPlatformObjectAccessInternal).CreateNamedPlatform(
                                                                           PlatformType.MultiprocessorSystem,
                                                                           null,
                                                                           platformInfo.Name);
        // Add the child platforms to the MP system
        IMPConfiguration mpConfig = platform as IMPConfiguration;
        foreach (IPlatformRegisterInfo regInfo in processorDict.Keys)
        {
          IPlatformObject childPlatform = processorDict[regInfo];
          (this.PlatformObjectManager as IPlatformObjectAccessInternal).TransformPlatforms(null, childPlatform);
          mpConfig.Platforms.Insert(childPlatform);
        }

        (platform as IPlatformRegister).Register(platformInfo);
        this.RegisterInfoServer.AddRegisterInfo(new[] { platformInfo }, false);
      }

      return platform;
    }

    protected override IEqualityComparer<IPlatformRegisterInfo> CreateRegisterInfoComparer(AssignmentMode mode)
    {
      return null;
    }

    protected override IPlatformRegisterInfo CreateRegisterInfoForAssignment(IAssignmentInfo assignment)
    {
      // Create MP register info based on MP assignment, but reset security keys and port addresses
      IPlatformRegisterInfo baseRegisterInfo = PlatformRegisterInfo.Create(assignment);

      foreach (IPlatformRegisterInfo child in baseRegisterInfo.Children)
      {
        // Only the identifier used by the assignment mode is kept. The other identifier is
        // cleared, so comparisons do not depend on it.
        child.SerialNumber = assignment.Mode == AssignmentMode.SerialNumberMode ? child.SerialNumber : "";
        child.PortAddress = assignment.Mode == AssignmentMode.PortAddressMode ? child.PortAddress : 0;
        child.BoardName = string.Empty;
      }

      return baseRegisterInfo;
    }

    public override bool IsRegisterInfoValid(IPlatformRegisterInfo registerInfo)
    {
      return base.IsRegisterInfoValid(registerInfo);
    }

    public override IPlatformObject SeekAssignablePlatform(object stream)
    {
      // NOP
      return null;
    }
  }
}
