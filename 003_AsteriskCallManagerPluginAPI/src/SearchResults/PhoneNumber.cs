namespace AsteriskCallManagerPluginAPI.SearchResults
{
    /// <summary>
    /// One number of a contact; Rank orders the numbers offered.
    /// </summary>
    public class PhoneNumber
    {
        public string Number { get; set; }
        public string SubTitle { get; set; }
        public string Type { get; set; }
        public double Rank { get; set; }
    }
}
