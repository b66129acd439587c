namespace torneTec.PlatformManagement.PlatformSeekers
{
    using torneTec.Common.MessageHandler.MessageWrapper;
    using torneTec.InterfaceDefinitions.PlatformManagement;

    /// <summary>
    /// The DS230x detection of a PHS seeker created for PhsDug or PhsLight. It keeps the seeker's
    /// message wrapper, feature manager and the seeker itself until it is disposed.
    /// </summary>
    internal sealed class DS230xDetection
    {
        private MessageWrapper messageWrapper;
        private IFeatureManager featureManager;
        private PhsPlatformSeeker seeker;

        /// <summary>
        /// Initializes a new instance of the <see cref="DS230xDetection"/> class.
        /// </summary>
        /// <param name="messageWrapper">The seeker's message wrapper.</param>
        /// <param name="featureManager">The seeker's feature manager.</param>
        /// <param name="seeker">The seeker the detection belongs to.</param>
        public DS230xDetection(MessageWrapper messageWrapper, IFeatureManager featureManager, PhsPlatformSeeker seeker)
        {
            this.messageWrapper = messageWrapper;
            this.featureManager = featureManager;
            this.seeker = seeker;
        }

        /// <summary>
        /// Lets go of what the detection was given.
        /// </summary>
        public void Dispose()
        {
            this.messageWrapper = null;
            this.featureManager = null;
            this.seeker = null;
        }
    }
}
