/*
 * One policy of a contact; System is imported for DateTimeOffset. IsExpired is a stored flag, not
 * computed from ExpirationDate, which may be null.
 */
using System;

namespace ObleLia.Models
{
    public class CallManagerAmsClientPolicyDto
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public bool IsSuspended { get; set; }
        public DateTimeOffset? ExpirationDate  { get; set; }
        public bool IsExpired  { get; set; }
        public string PolicyUrl { get; set; }
        public string PolicyNumber { get; set; }
    }
}
