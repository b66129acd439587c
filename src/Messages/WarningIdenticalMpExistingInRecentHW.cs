using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.WarningIdenticalMpExistingInRecentHW
    /// </summary>
    public class WarningIdenticalMpExistingInRecentHW : BaseMessage
    {
        /// <summary>
        /// Warns that an identical platform already exists in recent hardware. It uses message code
        /// 5 and a warning box.
        /// </summary>
        public WarningIdenticalMpExistingInRecentHW(string platformName) : base(Severity.Warning)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 5; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.WarningMessageBox;
            // The platform name is the only message parameter.
            AddParameter(platformName); 
        }
    }
}
