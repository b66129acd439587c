using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoSCALEXIOFoundWithAliasName
    /// </summary>
    public class ErrorNoSCALEXIOFoundWithAliasName : BaseMessage
    {
        /// <summary>
        /// Reports that no SCALEXIO was found with the given alias name, as message code 2. The
        /// parameter is an object, unlike the string parameters of its sibling messages.
        /// </summary>
        public ErrorNoSCALEXIOFoundWithAliasName(object aliasName)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 2; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The alias name is the only message parameter.
            AddParameter(aliasName);
        }
    }
}
