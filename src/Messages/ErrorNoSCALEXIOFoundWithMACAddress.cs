using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoSCALEXIOFoundWithMACAddress
    /// </summary>
    public class ErrorNoSCALEXIOFoundWithMACAddress : BaseMessage
    {
        /// <summary>
        /// Reports that no SCALEXIO was found with the given MAC address, as message code 4 in
        /// sub-module 1830 of main module 6.
        /// </summary>
        public ErrorNoSCALEXIOFoundWithMACAddress(string macAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 4; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The MAC address is the only message parameter.
            AddParameter(macAddress);
        }
    }
}
