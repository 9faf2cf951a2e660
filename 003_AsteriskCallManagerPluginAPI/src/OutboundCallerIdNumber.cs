/*
 * Describes outgoing caller-ID numbers, each tagged with a plugin's Guid, and named groups of them
 * whose Numbers collection starts empty rather than null.
 */
using System;

namespace AsteriskCallManagerPluginAPI
{
    public class OutboundCallerIdNumber
    {
        public string Name { get; set; }

        public string Number { get; set; }

        public Guid PluginId { get; set; }
    }

    public class OutboundCallerIdNumberGroup
    {
        public string Name { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<OutboundCallerIdNumber> Numbers { get; set; } =
            new System.Collections.ObjectModel.ObservableCollection<OutboundCallerIdNumber>();
    }
}
