using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoPlatformFoundWithMACAddress 
    /// </summary>
    public class ErrorNoPlatformFoundWithMACAddress : BaseMessage
    {
        /// <summary>
        /// Reports that no platform of the given type was found with the MAC address, as message
        /// code 14 in sub-module 1830.
        /// </summary>
        public ErrorNoPlatformFoundWithMACAddress(string platformType, string macAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 14; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            // This is the only "no platform found" message that uses an error box instead of a
            // warning box.
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            AddParameter(platformType);
            AddParameter(macAddress);
        }
    }
}
