using AsteriskCallManager.Commands;

namespace AsteriskCallManager
{
    /// <summary>
    /// A search result offered in the contact search, ranked by Score.
    /// </summary>
    public interface IContactControlViewModel
    {
        double Score { get; }
        DelegateParameterCommand<string> NumberSelectedCommand { get; set; }
    }
}
