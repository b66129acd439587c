using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoVEOSIpAddress
    /// </summary>
    public class ErrorNoVEOSIpAddress : BaseMessage
    {
        /// <summary>
        /// Reports that the kernel could not be reached at the IP address, as message code 41 in sub-module 1830.
        /// </summary>
        public ErrorNoVEOSIpAddress(string ipAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 41; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The ipAddress is the only message parameter.
            AddParameter(ipAddress);
        }
    }
}
