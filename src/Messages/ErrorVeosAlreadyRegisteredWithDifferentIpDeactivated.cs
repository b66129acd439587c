using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorVeosAlreadyRegisteredWithDifferentIpDeactivated
    /// </summary>
    public class ErrorVeosAlreadyRegisteredWithDifferentIpDeactivated : BaseMessage
    {
        /// <summary>
        /// Reports that the kernel is known in recent hardware with another IP address and deactivated, as message code 39 in sub-module 1830.
        /// </summary>
        public ErrorVeosAlreadyRegisteredWithDifferentIpDeactivated(string hostName, string ipAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 39; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The parameters follow in the order the message text expects them.
            AddParameter(hostName);
            AddParameter(ipAddress);
        }
    }
}
