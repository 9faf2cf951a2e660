// STAND-IN for Microsoft Outlook and its interop assembly (Microsoft.Office.Interop.Outlook).
// There is no Outlook here, so this small library offers only what the Outlook plug-in calls:
// Application, the MAPI namespace, the default Contacts folder, its items and ContactItem's fields.
// The contacts are read from the JSON file named by the environment variable
// ACM_OUTLOOK_CONTACTS_FILE: an array of objects whose keys are ContactItem's property names.
// With the variable unset the Contacts folder is empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }

    public class Application
    {
        public NameSpace GetNamespace(string type)
            => type == "MAPI" ? new NameSpace() : throw new ArgumentException($"Unknown namespace type: {type}");
    }

    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
            => folderType == OlDefaultFolders.olFolderContacts ? new MAPIFolder() : throw new ArgumentException($"No such folder: {folderType}");
    }

    public class MAPIFolder
    {
        public const string ContactsFileVariable = "ACM_OUTLOOK_CONTACTS_FILE";

        /// <summary>
        /// Read from the contacts file on each call, as Outlook would give its current contents.
        /// </summary>
        public Items Items
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(ContactsFileVariable);
                return new Items(string.IsNullOrEmpty(path)
                    ? new List<ContactItem>()
                    : JsonSerializer.Deserialize<List<ContactItem>>(File.ReadAllText(path)));
            }
        }
    }

    public class Items : IEnumerable
    {
        private readonly List<ContactItem> _items;

        public Items(List<ContactItem> items)
        {
            _items = items;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>
    /// A field missing from the file reads as empty text, as an empty field does in Outlook.
    /// </summary>
    public class ContactItem
    {
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string JobTitle { get; set; } = string.Empty;
        public string Email1Address { get; set; } = string.Empty;
        public string BusinessAddressStreet { get; set; } = string.Empty;
        public string BusinessAddressCity { get; set; } = string.Empty;
        public string BusinessAddressState { get; set; } = string.Empty;
        public string BusinessAddressPostalCode { get; set; } = string.Empty;
        public string BusinessTelephoneNumber { get; set; } = string.Empty;
        public string MobileTelephoneNumber { get; set; } = string.Empty;
        public string HomeTelephoneNumber { get; set; } = string.Empty;
    }
}
