using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorProcessorBoardToAssingIsAlreadyRegisteredAsAMemberOfAnotherPlatform
    /// </summary>
    public class ErrorProcessorBoardToAssingIsAlreadyRegisteredAsAMemberOfAnotherPlatform : BaseMessage
    {
        /// <summary>
        /// Reports that the processor board to assign is a member of another platform, as message code 28 in sub-module 1830.
        /// </summary>
        public ErrorProcessorBoardToAssingIsAlreadyRegisteredAsAMemberOfAnotherPlatform(string name)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 28; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The name is the only message parameter.
            AddParameter(name);
        }
    }
}
