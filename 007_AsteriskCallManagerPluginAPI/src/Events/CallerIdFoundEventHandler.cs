namespace AsteriskCallManagerPluginAPI.Events
{
    /// <summary>
    ///     Event handler for the CallerIdFound event
    /// </summary>
    public delegate void CallerIdFoundEventHandler(object sender, CallerIdFoundEventArgs e);
}
