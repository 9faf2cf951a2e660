namespace AsteriskCallManagerPluginAPI.Events
{
    /// <summary>
    ///     Event handler for events that include an <see cref="MessageEventArgs" />.
    /// </summary>
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);

    /// <summary>
    ///     Event handler for the ActionId event
    /// </summary>
    public delegate void ActionIdEventHandler(object sender, MessageEventArgs e);
}
