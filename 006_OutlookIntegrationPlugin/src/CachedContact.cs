/*
 * Caches contacts as plain objects that the plugin keeps in its settings, and converts them to and
 * from the host's PersonSearchResult. The plugin searches this cache and matches caller IDs
 * against it, turning each hit into a PersonSearchResult through the implicit operator below. Each
 * contact owns a list of CachedContactNumber entries, which only the conversion to a search result
 * carries across.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.SearchResults;
using System.Collections.Generic;
using System.Linq;

namespace OutlookIntegrationPlugin
{
    public class CachedContact
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }

        public string Company { get; set; }
        public string Title { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string Email { get; set; }
        public string Street { get; set; }
        public string PictureUri { get; set; }

        public List<CachedContactNumber> Numbers { get; set; }

        /// <summary>
        /// Only the contact fields come over from a search result. Numbers starts as a new empty
        /// list, so any phone numbers on the result are not copied.
        /// </summary>
        public static implicit operator CachedContact(PersonSearchResult searchResult)
        => new CachedContact 
        {
            Firstname = searchResult.Firstname,
            Email = searchResult.Email,
            Lastname = searchResult.Lastname,
            Company = searchResult.Company,
            Title = searchResult.Title,
            State = searchResult.State,
            City = searchResult.City,
            Zip = searchResult.Zip,
            Street = searchResult.Street,
            PictureUri = searchResult.PictureUri,
            Numbers = new List<CachedContactNumber>()
        };
        /// <summary>
        /// The contact's numbers come along, so a search result can be dialled.
        /// </summary>
        public static implicit operator PersonSearchResult(CachedContact contact)
        {
            // A null Numbers list yields an empty PhoneNumbers collection. Each number's Title
            // becomes the PhoneNumber's Type, while Number, SubTitle and Rank map to fields of the
            // same name.
            return new PersonSearchResult()
            {
                Firstname = contact.Firstname,
                Email = contact.Email,
                Lastname = contact.Lastname,
                Company = contact.Company,
                Title = contact.Title,
                State = contact.State,
                City = contact.City,
                Zip = contact.Zip,
                Street = contact.Street,
                PictureUri = contact.PictureUri,
                PhoneNumbers = new ObservableCollectionEx<PhoneNumber>((contact.Numbers ?? new List<CachedContactNumber>())
                    .Select(n => new PhoneNumber { Number = n.Number, SubTitle = n.SubTitle, Type = n.Title, Rank = n.Rank }))
            };
        }
    }
}
