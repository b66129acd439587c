using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoSeekerFound
    /// </summary>
    public class ErrorNoSeekerFound : BaseMessage
    {
        /// <summary>
        /// Reports that no seeker handles the platform type, as message code 48 in sub-module 1830.
        /// </summary>
        public ErrorNoSeekerFound(string platformType)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 48; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The platformType is the only message parameter.
            AddParameter(platformType);
        }
    }
}
