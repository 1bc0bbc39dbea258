using System.Windows;
using ActiproSoftware.Windows;
using Ixvatro.Utility.Graph;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// Provides data for the Cancelled RelocateEdge routed event.
    /// </summary>
    public class RelocateEdgeRoutedEventArgs : CancelRoutedEventArgs
    {
        // Public Properties (6) 

        /// <summary>
        /// Gets the DataflowGraph associated with this event.
        /// </summary>
        public DataflowGraph DataflowGraph
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the old GraphEdge associated with this event. 
        /// </summary>
        public GraphEdge<IDataflowItem> OldEdge
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the new source GraphNode associated with this event.
        /// </summary>
        public GraphNode<IDataflowItem> NewSourceNode
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the new sink GraphNode associated with this event.
        /// </summary>
        public GraphNode<IDataflowItem> NewSinkNode
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the new source data associated with this event.
        /// </summary>
        public object NewSourceData
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the new sink data associated with this event.
        /// </summary>
        public object NewSinkData
        {
            get;
            private set;
        }

        // Constructors (1) 

        /// <summary>
        /// Initializes a new instance of <see cref="RelocateEdgeRoutedEventArgs"/> class.
        /// </summary>
        public RelocateEdgeRoutedEventArgs(RoutedEvent routedEvent, DataflowGraph dataflowGraph, GraphEdge<IDataflowItem> oldEdge,
            GraphNode<IDataflowItem> newSourceNode, GraphNode<IDataflowItem> newSinkNode, object newSourceData, object newSinkData)
        {
            // RoutedEvent is set here so the args can be raised without passing the event
            // separately; all other values are fixed once built, since their setters are private.
            this.RoutedEvent = routedEvent;
            DataflowGraph = dataflowGraph;
            // OldEdge is the edge before the move; the new nodes and data describe where it should
            // end up, and a handler can cancel through the base args.
            OldEdge = oldEdge;
            NewSourceNode = newSourceNode;
            NewSinkNode = newSinkNode;
            NewSourceData = newSourceData;
            NewSinkData = newSinkData;
        }

    }
}
