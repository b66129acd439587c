using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorPlatformConnectedFailed
    /// </summary>
    public class ErrorPlatformConnectedFailed : BaseMessage
    {
        /// <summary>
        /// Reports that the platform could not be connected, as message code 30 in sub-module 1830.
        /// </summary>
        public ErrorPlatformConnectedFailed(string platformType)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 30; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The platformType is the only message parameter.
            AddParameter(platformType);
        }
    }
}
