/*
 * One entry of a caller ID lookup result, with name, title, company, street address and email,
 * plus a Policies list of CallManagerAmsClientPolicyDto attached to that contact.
 */
using System.Collections.Generic;

namespace ObleLia.Models
{
    public class CallManagerAmsClientPhoneNumberDto
    {
        public string FirstName { get; set; }
        public string LastName  { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string Street1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Email { get; set; }
        public List<CallManagerAmsClientPolicyDto> Policies { get; set; }
    }
}
