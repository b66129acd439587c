using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    ///<summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.WarningMpNameInUseRegisterWithDefault 
    ///</summary>
    public class WarningMpNameInUseRegisterWithDefault : BaseMessage
    {
        /// <summary>
        /// Warns that the platform name is already in use, as message code 6. Its class name says
        /// the default name is used for registration instead.
        /// </summary>
        public WarningMpNameInUseRegisterWithDefault(string platformName) : base(Severity.Warning)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 6; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.WarningMessageBox;
            // The platform name is the only message parameter.
            AddParameter(platformName); 
        }
    }
}
