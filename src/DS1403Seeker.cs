using torneTec.PlatformManagement.Automation;
using torneTec.Common.CorePlatformManagement.Operations.Platform;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Provides a platform seeker specifically for the DS1403 platform.
    /// </summary>
    public class DS1403Seeker : SmartSeeker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DS1403Seeker"/> class.
        /// </summary>
        /// <param name="platformType"> In addition to predefined values, it can be a NET.4.0 language extension enumeration that contains other platform types.
        /// The translation module has to support this new platform types as well for a proper translation. </param>
        /// <param name="typeDescription">Specificies a set of property-value pairs different from standard settings.
        /// The translation module has to support the property-value pairs as well for a proper translation. </param>
        /// <param name="pom">
        /// The platform object manager for the platform managemnet to be worked with.
        /// </param>
        /// <param name="name">The name.</param>
        public DS1403Seeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
            : base(platformType, typeDescription, pom, name)
        {
            // The variant settings registered for this board; each entry overrides a standard
            // setting, and wake-on-LAN is switched off by storing 0 as a boxed int.
            System.Collections.Generic.Dictionary<string, object> capabilities = new System.Collections.Generic.Dictionary<string, object>
            {
                {"HasWakeOnLan",0}
            };
            // The indexer assigns rather than adds, so an entry already stored under "DS1403" is
            // replaced instead of throwing.
            SupportedPlatformVariants["DS1403"] = capabilities;
        }

        /// <summary>
        /// Identifier the base seeker uses to recognise this board type; the variant key above uses
        /// the same "DS1403" text.
        /// </summary>
        protected override string PlatformTypeToDSNumber => PlatformManagementPlatformTypes.DS1403;
        protected override string ClusterPlatformType => PlatformManagementPlatformTypes.DS1403CLUSTER;
        /// <summary>
        /// Fixed display name reported for the processing unit.
        /// </summary>
        protected override string DefaultProcessingUnitName => "DS1403 Processor Board";
        protected override ProductFamily ProductFamily => ProductFamily.DsSimBoardMid;

        /// <summary>
        /// Returns the default name of this platform
        /// </summary>
        protected override string DefaultPlatformName
        {
            get
            {
                // Unlike the DS1202 seeker, the name is returned with the casing the name server
                // supplies.
                return (PlatformObjectManager.PlatformNameServer.GetDefaultName(ProvidedPlatformType));
            }
        }
    }
}
