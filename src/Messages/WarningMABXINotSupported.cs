using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.WarningMABXINotSupported
    /// </summary>
    public class WarningMABXINotSupported : BaseMessage
    {
        /// <summary>
        /// Warns that bus-connected units of this type are not restored from recent hardware, as message code 19 in sub-module 1830.
        /// </summary>
        public WarningMABXINotSupported()
            : base(Severity.Warning)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 19; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.WarningMessageBox;
            // The message has no parameters.
        }
    }
}
