namespace AsteriskCallManagerPluginAPI.Events
{
    /// <summary>
    ///     Event handler for the AMI Disconnected event
    /// </summary>
    public delegate void DisconnectedEventHandler(object sender, OnDisconnectedEventArgs e);
}
