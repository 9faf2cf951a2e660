namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Represents a grouping of caller ids.
    /// </summary>
    public class OutboundCallerIdNumberGroup
    {
        /// <summary>
        /// The name of the group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// All the usable outbound calleridnum's
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<OutboundCallerIdNumber> Numbers { get; set; }
            = new System.Collections.ObjectModel.ObservableCollection<OutboundCallerIdNumber>();
    }
}
