using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.InfoSmartPlatformWillBeAutoRegisteredViaEvent
    /// </summary>
    public class InfoSmartPlatformWillBeAutoRegisteredViaEvent : BaseMessage
    {
        /// <summary>
        /// Informs that the platform is registered as soon as its units come on line, as message code 21 in sub-module 1830.
        /// </summary>
        public InfoSmartPlatformWillBeAutoRegisteredViaEvent(string name)
            : base(Severity.Information)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 21; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyInformationMessageBox;
            // The name is the only message parameter.
            AddParameter(name);
        }
    }
}
