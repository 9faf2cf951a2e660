namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Types of insurance policies
    /// </summary>
    public enum InsurancePolicyType
    {
        /// <summary>
        /// A lead
        /// </summary>
        Lead =1,

        /// <summary>
        /// A proposal or quote.
        /// </summary>
        Proposal,

        /// <summary>
        /// A binder or application
        /// </summary>
        Binder,

        /// <summary>
        /// An annually renewed policy
        /// </summary>
        Annual,

        /// <summary>
        /// Some other type
        /// </summary>
        Other
    }
}
