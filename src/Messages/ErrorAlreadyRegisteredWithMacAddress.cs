using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorAlreadyRegisteredWithMacAddress 
    /// </summary>
    public class ErrorAlreadyRegisteredWithMacAddress : BaseMessage
    {
        /// <summary>
        /// Reports that a platform with this MAC address is already registered, as message code 9
        /// in sub-module 1830.
        /// </summary>
        public ErrorAlreadyRegisteredWithMacAddress(string macAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 9; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The MAC address is the only message parameter.
            AddParameter(macAddress);
        }
    }
}
