using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.WarningTopologyCheck
    /// </summary>
    public class WarningTopologyCheck : BaseMessage
    {
        /// <summary>
        /// Warns that the Gigalink topology check of the multiprocessor system failed, as message code 44 in sub-module 1830.
        /// </summary>
        public WarningTopologyCheck()
            : base(Severity.Warning)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 44; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.WarningMessageBox;
            // The message has no parameters.
        }
    }
}
