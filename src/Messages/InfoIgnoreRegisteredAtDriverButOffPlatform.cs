using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.InfoIgnoreRegisteredAtDriverButOffPlatform
    /// </summary>
    public class InfoIgnoreRegisteredAtDriverButOffPlatform : BaseMessage
    {
        /// <summary>
        /// Informs that a recent platform is known to the device driver but its board is not present, as message code 20 in sub-module 1830.
        /// </summary>
        public InfoIgnoreRegisteredAtDriverButOffPlatform(string name)
            : base(Severity.Information)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 20; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyInformationMessageBox;
            // The name is the only message parameter.
            AddParameter(name);
        }
    }
}
