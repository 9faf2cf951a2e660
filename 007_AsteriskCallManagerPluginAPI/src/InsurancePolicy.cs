using System;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Details about an insurance policys
    /// </summary>
    public class InsurancePolicy : ObservableObject
    {
        /// <summary>
        /// Title for the policy
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The line of coverage
        /// </summary>
        public string LineOfCoverage { get; set; }

        /// <summary>
        /// Insurance policy type
        /// </summary>
        public InsurancePolicyType? Type { get; set; }

        /// <summary>
        /// The suspense status
        /// </summary>
        public string SuspenseStatus { get; set; }

        /// <summary>
        /// The suspsense event due date
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// An identifier for the policy
        /// </summary>
        public string PolicyNumber { get; set; }

        /// <summary>
        /// This allows the policy to be opened in a browser, or other program specific information
        /// about the policy. Could be a web url or some string representation of an applicationspecific command.
        /// </summary>
        public string PolicyUri { get; set; }
    }
}
