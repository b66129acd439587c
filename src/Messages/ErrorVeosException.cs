using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorVeosException
    /// </summary>
    public class ErrorVeosException : BaseMessage
    {
        /// <summary>
        /// Reports the text of a kernel access failure, as message code 42 in sub-module 1830.
        /// </summary>
        public ErrorVeosException(string exceptionMessage)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 42; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The exceptionMessage is the only message parameter.
            AddParameter(exceptionMessage);
        }
    }
}
