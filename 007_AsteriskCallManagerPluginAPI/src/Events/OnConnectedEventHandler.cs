namespace AsteriskCallManagerPluginAPI.Events
{
    /// <summary>
    ///     Event handler for the AMI Connected event
    /// </summary>
    public delegate void OnConnectedEventHandler(object sender, OnConnectEventArgs e);
}
