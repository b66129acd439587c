using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.InfoTryingToConnect
    /// </summary>
    public class InfoTryingToConnect : BaseMessage
    {
        /// <summary>
        /// Informs that a connection to the platform is being tried, as message code 15 in sub-module 1830.
        /// </summary>
        public InfoTryingToConnect(string platformName)
            : base(Severity.Information)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 15; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyInformationMessageBox;
            // The platformName is the only message parameter.
            AddParameter(platformName);
        }
    }
}
