namespace AsteriskCallManagerPluginAPI.SearchResults
{
    /// <summary>
    /// The searched text itself, offered as a number to dial.
    /// </summary>
    public class NumberSearchResult : ISearchResult
    {
        public double Score { get; set; }
        public PluginSearchSource ContactSearchSource { get; set; }
        public string Number { get; set; }
    }
}
