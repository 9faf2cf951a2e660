/*
 * One outbound caller ID entry with a long Id, Name and Number.
 */
namespace ObleLia.Models
{
    public class OutboundCallerId
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
    }
}
