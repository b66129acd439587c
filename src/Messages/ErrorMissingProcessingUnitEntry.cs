using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.PlatformSeekers.Messages
{
    /// <summary>
    /// torneTec.PlatformManagement.PlatformSeekers.Messages.ErrorMissingProcessingUnitEntry
    /// </summary>
    public class ErrorMissingProcessingUnitEntry : BaseMessage
    {
        /// <summary>
        /// Reports that a system entry of the cluster has no processing unit in recent hardware, as message code 24 in sub-module 1830.
        /// </summary>
        public ErrorMissingProcessingUnitEntry(string clusterName, string systemName, string ipAddress)
            : base(Severity.Error)
        {
            base.ModuleName = "Platform Management"; // Bundle name. E.g. "NI Mechatronics" or "Automation Desk", etc. 
            base.MainModuleNumber = 6; // Main module number used for the device driver. 
            base.SubModuleNumber = 1830; // Refers to the SubModuleID (=message id) of the device driver
            base.MessageCode = 24; // Message code to the message above. Each SubModuleID can have up to 99 Messages. 
            base.DialogFormat = DialogFormat.OnlyErrorMessageBox;
            // The parameters follow in the order the message text expects them.
            AddParameter(clusterName);
            AddParameter(systemName);
            AddParameter(ipAddress);
        }
    }
}
