using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorVeosAlreadyRegisteredWithDifferentIp
    /// </summary>
    public class ErrorVeosAlreadyRegisteredWithDifferentIp : BaseMessage
    {
        /// <summary>
        /// Reports that the kernel is already registered with another IP address, as message code 37 in sub-module 1830.
        /// </summary>
        public ErrorVeosAlreadyRegisteredWithDifferentIp(string hostName, string ipAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 37; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The parameters follow in the order the message text expects them.
            AddParameter(hostName);
            AddParameter(ipAddress);
        }
    }
}
