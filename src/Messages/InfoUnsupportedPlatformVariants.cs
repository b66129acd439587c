using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.InfoUnsupportedPlatformVariants
    /// </summary>
    public class InfoUnsupportedPlatformVariants : BaseMessage
    {
        /// <summary>
        /// Informs that recent hardware holds platform variants this seeker does not support, as message code 26 in sub-module 1830.
        /// </summary>
        public InfoUnsupportedPlatformVariants(string dsNumbers)
            : base(Severity.Information)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 26; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyInformationMessageBox;
            // The dsNumbers is the only message parameter.
            AddParameter(dsNumbers);
        }
    }
}
