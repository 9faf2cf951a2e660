/*
 * Holds display data for one insurance policy, and each property raises a change notification
 * through SetField only when its value actually changes.
 */
using System;

namespace AsteriskCallManagerPluginAPI
{
    public class InsurancePolicy : ObservableObject
    {
        private string _title;
        public string Title
        { get { return _title; } set { SetField(ref _title, value); } }

        private string _lineOfCoverage;
        public string LineOfCoverage
        { get { return _lineOfCoverage; } set { SetField(ref _lineOfCoverage, value); }
        }

        /// <summary>
        /// Nullable so that an unset type can be told apart from any enum value.
        /// </summary>
        private InsurancePolicyType? _type;
        public InsurancePolicyType? Type
        { get { return _type; } set { SetField(ref _type, value); } }

        private string _suspenseStatus;
        public string SuspenseStatus
        { get { return _suspenseStatus; } set { SetField(ref _suspenseStatus, value); } }

        /// <summary>
        /// Null when no expiration date is set.
        /// </summary>
        private DateTime? _expirationDate;
        public DateTime? ExpirationDate
        { get { return _expirationDate; } set { SetField(ref _expirationDate, value); } }

        private string _policyNumber;
        public string PolicyNumber
        { get { return _policyNumber; } set { SetField(ref _policyNumber, value); } }

        private string _policyUri;
        public string PolicyUri
        { get { return _policyUri; } set { SetField(ref _policyUri, value); } }
    
    }
}
