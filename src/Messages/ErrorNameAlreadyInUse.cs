using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNameAlreadyInUse
    /// </summary>
    public class ErrorNameAlreadyInUse : BaseMessage
    {
        /// <summary>
        /// Reports that the name is already in use, as message code 32 in sub-module 1830.
        /// </summary>
        public ErrorNameAlreadyInUse(string name)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 32; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The name is the only message parameter.
            AddParameter(name);
        }
    }
}
