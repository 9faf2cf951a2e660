/*
 * Holds one contact found for a caller: name, company, picture, address, insurance policies and
 * the search source. Only Name, Company and PictureUri notify on change, and setting Name or
 * Company also notifies DisplayName. The other properties don't notify, so changing them after
 * binding doesn't update the view.
 */
using System.Collections.ObjectModel;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// A contact a plug-in found for a caller's number.
    /// </summary>
    public class CallerIdLookupResult : ObservableObject
    {
        private string _name;
        private string _pictureUri;
        private string _company;

        /// <summary>
        /// DisplayName is notified whatever SetField did, so a binding to it re-reads after every
        /// set.
        /// </summary>
        public string Name { get => _name; set { SetField(ref _name, value); InvokePropertyChanged(nameof(DisplayName)); } }

        /// <summary>
        /// The name, or the company when there is no name.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(Name) ? Company : Name;

        public string PictureUri { get => _pictureUri; set => SetField(ref _pictureUri, value); }
        public string Company { get => _company; set { SetField(ref _company, value); InvokePropertyChanged(nameof(DisplayName)); } }
        public string Title { get; set; }
        public string Street1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Email { get; set; }
        public string ProfileUri { get; set; }
        /// <summary>
        /// Starts empty rather than null, so policies can be added right away.
        /// </summary>
        public ObservableCollection<InsurancePolicy> InsurancePolicies { get; set; } = new ObservableCollection<InsurancePolicy>();
        public PluginSearchSource ContactSearchSource { get; set; }
    }
}
