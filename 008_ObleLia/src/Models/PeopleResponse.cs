/*
 * Wraps Person records in a Value list, the same shape as the other response wrappers.
 */
using System.Collections.Generic;

namespace ObleLia.Models
{
    public class PeopleResponse
    {
        public List<Person> Value { get; set; }
    }
}
