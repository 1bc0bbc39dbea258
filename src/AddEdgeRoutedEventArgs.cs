using System.Windows;
using ActiproSoftware.Windows;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// Provides data for the Cancelled AddEdge routed event.
    /// </summary>
    public class AddEdgeRoutedEventArgs : CancelRoutedEventArgs
    {
        // Public Properties (5) 

        /// <summary>
        /// Gets the DataflowGraph associated with this event.
        /// </summary>
        public DataflowGraph DataflowGraph
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source item of the new edge.
        /// </summary>
        public IDataflowItem SourceItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the sink item of the new edge.
        /// </summary>
        public IDataflowItem SinkItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source data of the new edge.
        /// </summary>
        public object SourceData
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the sink data of the new edge.
        /// </summary>
        public object SinkData
        {
            get;
            private set;
        }

        // Constructors (1) 

        /// <summary>
        /// Initializes a new instance of <see cref="AddEdgeRoutedEventArgs"/> class.
        /// </summary>
        public AddEdgeRoutedEventArgs(RoutedEvent routedEvent, DataflowGraph dataflowGraph, IDataflowItem sourceItem,
            IDataflowItem sinkItem, object sourceData, object sinkData)
        {
            this.RoutedEvent = routedEvent;
            DataflowGraph = dataflowGraph;
            SourceItem = sourceItem;
            SinkItem = sinkItem;
            SourceData = sourceData;
            SinkData = sinkData;
        }
    }
}
