/*
 * Holds one phone number of a cached contact; CachedContact maps Title to a PhoneNumber's Type.
 */
using AsteriskCallManagerPluginAPI.SearchResults;

namespace OutlookIntegrationPlugin
{
    public class CachedContactNumber
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Number { get; set; }
        public double Rank { get; set; }
    }
}
