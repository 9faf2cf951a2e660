/*
 * One person record keyed by a long PersonId, with name, home, work and mobile phones, an
 * Extension, title, company, street address and email; every member except PersonId is a string.
 */
namespace ObleLia.Models
{
    public class Person
    {
        public long PersonId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string HomePhone { get; set; }
        public string WorkPhone { get; set; }
        public string MobilePhone { get; set; }
        public string Extension  { get; set; }
        public string Title  { get; set; }
        public string CompanyName  { get; set; }
        public string Street1  { get; set; }
        public string City  { get; set; }
        public string State  { get; set; }
        public string Zip  { get; set; }
        public string Email { get; set; }
    }
}
