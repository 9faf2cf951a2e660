/*
 * Contract for a search result: a settable score and its search source.
 */
namespace AsteriskCallManagerPluginAPI.SearchResults
{
    public interface ISearchResult
    {
        double Score { get; set; }
        PluginSearchSource ContactSearchSource { get; set; }
    }
}
