using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    /// <summary>
    /// A view model that shows one call in a list.
    /// </summary>
    public interface ICallViewModel
    {
        IAsteriskCall Call { get; }
        bool IsSelected { get; set; }
    }
}
