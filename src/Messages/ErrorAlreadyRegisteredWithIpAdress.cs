using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorAlreadyRegisteredWithIpAdress 
    /// </summary>
    public class ErrorAlreadyRegisteredWithIpAdress : BaseMessage
    {
        /// <summary>
        /// Reports that a platform with this IP address is already registered, as message code 7 in
        /// sub-module 1830.
        /// </summary>
        public ErrorAlreadyRegisteredWithIpAdress(string ipAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 7; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The IP address is the only message parameter.
            AddParameter(ipAddress);
        }
    }
}
