using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorAmbiguousNamesFound
    /// </summary>
    public class ErrorAmbiguousNamesFound : BaseMessage
    {
        /// <summary>
        /// Reports names that are used more than once, as message code 31 in sub-module 1830.
        /// </summary>
        public ErrorAmbiguousNamesFound(string names)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 31; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The names is the only message parameter.
            AddParameter(names);
        }
    }
}
