/*
 * Adds caller ID, the bridged channel and unique id of the other side, and an observable list of
 * caller-ID look-up results with one selected, plus answer, transfer and ignore actions.
 */
using System.Collections.ObjectModel;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// A two-party call with its caller ID and the look-up results found for it.
    /// </summary>
    public interface ICall : IAsteriskCall
    {
        ObservableCollection<CallerIdLookupResult> CallerIdLookupResults { get; }
        CallerIdLookupResult SelectedCallerIdLookupResult { get; set; }
        bool HasUserSelectedCallerId { get; set; }
        bool IsFeatureCode { get; set; }
        string Title { get; }
        string CallerIdName { get; set; }
        string CallerIdNum { get; set; }
        string BridgedChannel { get; set; }
        string BridgedUniqueId { get; set; }
        string PictureUri { get; set; }
        void AnswerAsync();
        /// <summary>
        /// These context defaults match those of IAMIClient.AttendedTransferAsync and
        /// BlindTransferAsync.
        /// </summary>
        void AttendedTransferAsync(string extension, string context = "from-internal");
        void BlindTransferAsync(string extension, string context = "acm-do-not-autoanswer");
        void IgnoreCallAsync();
    }
}
