namespace AsteriskCallManagerPluginAPI.Events
{
    /// <summary>
    ///     OnAuthenticatedEventHandle for when the AMI client has authenticated
    /// </summary>
    public delegate void OnAuthenticatedEventHandler(object sender, OnAuthenticatedEventArgs e);
}
