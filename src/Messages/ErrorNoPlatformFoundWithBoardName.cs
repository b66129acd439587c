using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorNoPlatformFoundWithBoardName 
    /// </summary>
    public class ErrorNoPlatformFoundWithBoardName : BaseMessage
    {
        /// <summary>
        /// Reports that no platform of the given type was found with the board name, as message
        /// code 13 in sub-module 1830.
        /// </summary>
        public ErrorNoPlatformFoundWithBoardName(string platformType, string boardName)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 13; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.WarningMessageBox;
            // The platform type comes first and the board name second, in the order the message
            // text expects its parameters.
            AddParameter(platformType);
            AddParameter(boardName);
        }
    }
}
