using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoPlatformFoundWithAliasName 
    /// </summary>
    public class ErrorNoPlatformFoundWithAliasName : BaseMessage
    {
        /// <summary>
        /// Reports that no platform of the given type was found with the alias name, as message
        /// code 12 in sub-module 1830.
        /// </summary>
        public ErrorNoPlatformFoundWithAliasName(string platformType, string aliasName)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 12; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.WarningMessageBox;
            // The platform type comes first and the alias name second, in the order the message
            // text expects its parameters.
            AddParameter(platformType);
            AddParameter(aliasName);
        }
    }
}
