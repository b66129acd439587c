using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorSNNotSetForAssignmetModeUseIdenticalPlatform
    /// </summary>
    public class ErrorSNNotSetForAssignmetModeUseIdenticalPlatform : BaseMessage
    {
        /// <summary>
        /// Reports that the identical-platform assignment mode needs a serial number, as message code 16 in sub-module 1830.
        /// </summary>
        public ErrorSNNotSetForAssignmetModeUseIdenticalPlatform(string platformType, string mode)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 16; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The parameters follow in the order the message text expects them.
            AddParameter(platformType);
            AddParameter(mode);
        }
    }
}
