using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorIpAddressNotSetForAssignmetModeUseEqualPlatform
    /// </summary>
    public class ErrorIpAddressNotSetForAssignmetModeUseEqualPlatform : BaseMessage
    {
        /// <summary>
        /// Reports that the equal-platform assignment mode over the network needs an IP address, as message code 18 in sub-module 1830.
        /// </summary>
        public ErrorIpAddressNotSetForAssignmetModeUseEqualPlatform(string platformType, string mode)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 18; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The parameters follow in the order the message text expects them.
            AddParameter(platformType);
            AddParameter(mode);
        }
    }
}
