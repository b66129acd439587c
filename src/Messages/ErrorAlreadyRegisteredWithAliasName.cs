using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorAlreadyRegisteredWithAliasName 
    /// </summary>
    public class ErrorAlreadyRegisteredWithAliasName : BaseMessage
    {
        /// <summary>
        /// Reports that a platform with this alias name is already registered, as message code 8 in
        /// sub-module 1830.
        /// </summary>
        public ErrorAlreadyRegisteredWithAliasName(string aliasName)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 8; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The alias name is the only message parameter.
            AddParameter(aliasName);
        }
    }
}
