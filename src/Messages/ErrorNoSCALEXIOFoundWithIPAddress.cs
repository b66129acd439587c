using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoSCALEXIOFoundWithIPAddress
    /// </summary>
    public class ErrorNoSCALEXIOFoundWithIPAddress : BaseMessage
    {
        /// <summary>
        /// Reports that no SCALEXIO was found at the given IP address, as message code 1 in
        /// sub-module 1830 of main module 6.
        /// </summary>
        public ErrorNoSCALEXIOFoundWithIPAddress(string ipAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 1; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            // Unlike the other SCALEXIO lookup errors in this sub-module, this one uses a warning
            // box.
            base.DialogFormat = DialogFormat.WarningMessageBox;
            AddParameter(ipAddress);
        }
    }
}
