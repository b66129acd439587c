using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorOverlappingPortAddressesOnMpRegistration
    /// </summary>
    public class ErrorOverlappingPortAddressesOnMpRegistration : BaseMessage
    {
        /// <summary>
        /// Reports the port addresses used by more than one member, as message code 53 in sub-module 1830.
        /// </summary>
        public ErrorOverlappingPortAddressesOnMpRegistration(string ports)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 53; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The ports is the only message parameter.
            AddParameter(ports);
        }
    }
}
