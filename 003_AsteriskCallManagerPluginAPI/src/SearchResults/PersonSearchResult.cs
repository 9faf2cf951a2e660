/*
 * Holds one contact found by a plug-in search, with its numbers in PhoneNumbers, and derives its
 * two display lines from the name, company and title fields.
 */
using System.Linq;

namespace AsteriskCallManagerPluginAPI.SearchResults
{
    /// <summary>
    /// A contact found by a plug-in's search. Header is the person's name (the company when
    /// there is none) and Subheader the company and title.
    /// </summary>
    public class PersonSearchResult : ISearchResult
    {
        public double Score { get; set; }
        public PluginSearchSource ContactSearchSource { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string PictureUri { get; set; }
        public string Extension { get; set; }
        public string Agency { get; set; }
        public ObservableCollectionEx<PhoneNumber> PhoneNumbers { get; set; } = new ObservableCollectionEx<PhoneNumber>();

        public string Header
        {
            get
            {
                // Trim drops the joining space, so a last name "Lee" alone gives "Lee"; with
                // neither name the result is empty and falls back to Company, which may itself be
                // null.
                var name = $"{Firstname} {Lastname}".Trim();
                return name.Length > 0 ? name : Company;
            }
        }

        /// <summary>
        /// The company is left out when Header already fell back to it, and blank parts are
        /// skipped: company "Acme" with title "CTO" gives "Acme - CTO", and a title alone gives
        /// "CTO" with no dash.
        /// </summary>
        public string Subheader => string.Join(" - ", new[] { Header == Company ? null : Company, Title }.Where(s => !string.IsNullOrWhiteSpace(s)));
    }
}
