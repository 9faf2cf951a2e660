/*
 * Reads every item of Outlook's default Contacts folder through Outlook interop on a thread-pool
 * task and turns each ContactItem into a CachedContact with name, company, title, email, business
 * address and ranked numbers. Items of any other type in the folder are skipped.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace OutlookIntegrationPlugin
{
    public partial class OutlookConnecter
    {
        /// <summary>
        /// Reads the default Contacts folder; the business, mobile and home numbers that are set
        /// become the contact's Numbers, ranked in that order.
        /// </summary>
        private Task<List<CachedContact>> QueryContactsAsync()
            => Task.Run(() =>
            {
                // Each query creates a new Application object and opens the MAPI namespace's
                // default contacts folder from it.
                var contactsFolder = new Application().GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                var contacts = new List<CachedContact>();
                foreach (var item in contactsFolder.Items)
                {
                    if (item is ContactItem contact)
                    {
                        // Blank numbers are filtered out before Select, so the rank counts only
                        // the numbers that are present: a contact with only a mobile and a home
                        // number gets Mobile rank 1 and Home rank 2.
                        contacts.Add(new CachedContact
                        {
                            Firstname = contact.FirstName,
                            Lastname = contact.LastName,
                            Company = contact.CompanyName,
                            Title = contact.JobTitle,
                            Email = contact.Email1Address,
                            Street = contact.BusinessAddressStreet,
                            City = contact.BusinessAddressCity,
                            State = contact.BusinessAddressState,
                            Zip = contact.BusinessAddressPostalCode,
                            Numbers = new[] { ("Business", contact.BusinessTelephoneNumber), ("Mobile", contact.MobileTelephoneNumber), ("Home", contact.HomeTelephoneNumber) }
                                .Where(n => !string.IsNullOrWhiteSpace(n.Item2))
                                .Select((n, i) => new CachedContactNumber { Title = n.Item1, Number = n.Item2, Rank = i + 1 })
                                .ToList()
                        });
                    }
                }
                return contacts;
            });
    }
}
