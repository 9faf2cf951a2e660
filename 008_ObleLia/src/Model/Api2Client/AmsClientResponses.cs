/*
 * Response shapes for client search and caller ID lookup, each outer type wrapping its results in
 * a Value list. The ObleLia.Models import is needed because the caller ID lookup reuses that
 * namespace's phone number record.
 */
using System.Collections.Generic;
using ObleLia.Models;

// Only groups response shapes; a using of ObleLia.Model.Api2Client brings them in.
namespace ObleLia.Model.Api2Client
{
    public class AmsClientSearchResponse
    {
        public List<AmsClientSearchDto> Value { get; set; }
    }

    public class AmsClientSearchDto
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string HomePhone { get; set; }
        public string WorkPhone { get; set; }
        public string MarinePhone { get; set; }
        public string PagerPhone { get; set; }
        public string OtherPhone { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string AgencyName { get; set; }
    }

    public class CallerIdLookupAms360Response
    {
        /// <summary>
        /// Holds CallManagerAmsClientPhoneNumberDto from ObleLia.Models, not a type of this
        /// namespace.
        /// </summary>
        public List<CallManagerAmsClientPhoneNumberDto> Value { get; set; }
    }
}
