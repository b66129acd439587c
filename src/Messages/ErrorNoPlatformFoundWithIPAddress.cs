using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoPlatformFoundWithIPAddress 
    /// </summary>
    public class ErrorNoPlatformFoundWithIPAddress : BaseMessage
    {
        /// <summary>
        /// Reports that no platform of the given type was found at the IP address, as message code
        /// 11 in sub-module 1830.
        /// </summary>
        public ErrorNoPlatformFoundWithIPAddress(string platformType, string ipAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 11; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.WarningMessageBox;
            // The platform type comes first and the IP address second, in the order the message
            // text expects its parameters.
            AddParameter(platformType);
            AddParameter(ipAddress);
        }
    }
}
