/*
 * Wraps OutboundCallerId entries in Value, a public field, not a property.
 */
using System.Collections.Generic;

namespace ObleLia.Models
{
    public class OutboundCallerIdResponse
    {
        public List<OutboundCallerId> Value;

    }
}
