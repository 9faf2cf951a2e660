/*
 * Event data carrying the edge a window was docked to, or Edge.None after undocking.
 */
using System.Windows;

namespace DockingWindow
{
    public delegate void ChangedEdgeHandler(object sender, ChangedEdgeArgs e);

    public class ChangedEdgeArgs : RoutedEventArgs
    {
        public Edge Edge { get; }
        public ChangedEdgeArgs(RoutedEvent routedEvent, Edge edge) : base(routedEvent)
        {
            Edge = edge;
        }
    }
}
