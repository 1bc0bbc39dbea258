using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Ixvatro.Utility.Graph;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls.ViewModel;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// GraphEdgeSinkAnchorViewModel.
    /// </summary>
    public class GraphEdgeSinkAnchorViewModel : GraphEdgeAnchorViewModel
    {
        // Public Properties (3) 

        /// <summary>
        /// Gets the GraphEdgeSinkAnchor associated with this GraphEdgeSinkAnchorViewModel.
        /// </summary>
        public GraphEdgeSinkAnchor GraphEdgeSinkAnchor { get; private set; }

        /// <summary>
        /// Gets the GraphEdgeViewModel associated with this GraphEdgeSinkAnchorViewModel.
        /// </summary>
        public GraphEdgeViewModel<IDataflowItem> GraphEdgeViewModel
        {
            get
            {
                return GraphNodeViewModel.ParentGraph.Edges.FirstOrDefault(
                    item => item.SinkAnchor == GraphEdgeSinkAnchor);
            }
        }

        /// <summary>
        /// Gets or sets the AnchorOrientation associated with this GraphEdgeSinkAnchorViewModel.
        /// </summary>
        public AnchorOrientation AnchorOrientation
        {
            get
            {
                // Returns Disconnected when no edge uses this anchor yet, which keeps the
                // comparisons below from reaching a null source anchor view model.
                if (GraphEdgeViewModel == null || GraphEdgeViewModel.SourceAnchorViewModel == null)
                    return AnchorOrientation.Disconnected;

                // A sink to the right of its source faces left; equal X counts as centered, so
                // exact double equality decides CenterFacing.
                if (Left > GraphEdgeViewModel.SourceAnchorViewModel.Left)
                    return AnchorOrientation.LeftFacing;
                if (Left == GraphEdgeViewModel.SourceAnchorViewModel.Left)
                    return AnchorOrientation.CenterFacing;
                return AnchorOrientation.RightFacing;
            }
        }

        /// <summary>
        /// Gets the edge connection point total.
        /// </summary>
        public override int TotalEdgeConnectionPoints { get { return GraphNodeViewModel.EdgeSinkAnchors.Count; } }

        /// <summary>
        /// Gets the edge connection point index.
        /// </summary>
        public override int EdgeConnectionPointIndex { get { return GraphNodeViewModel.EdgeSinkAnchors.IndexOf(this); } }

        /// <summary>
        /// Gets the position of this GraphEdgeAnchorViewModel.
        /// </summary>
        public override Point Position
        {
            get
            {
                var bounds = GraphNodeViewModel.Bounds;
                double difference;
                var isSingleInTransformation = false; // Contains an AST that is a single-input transformation
                var isLimitedInTransformation = false; // Contains an AST whose view model limits its inputs
                var isConstraintContainer = false; // Contained in a container with a constraint mode
                if (GraphNodeViewModel.FrameworkItem != null)
                {
                    isSingleInTransformation = GraphNodeViewModel.FrameworkItem is AstSingleInTransformationNode;
                    isLimitedInTransformation = GraphNodeViewModel.FrameworkItem.PropertyChangeNotificationTarget is ILimitedInTransformationViewModel;
                    AstContainerTaskBaseNode container = GraphNodeViewModel.FrameworkItem.ParentItem as AstContainerTaskBaseNode;
                    isConstraintContainer = container != null && (container.ConstraintMode == ContainerConstraintMode.Success || container.ConstraintMode == ContainerConstraintMode.Failure || container.ConstraintMode == ContainerConstraintMode.Completion);
                }

                // These nodes leave a gap at each end: with width 120 and 2 anchors the spacing is
                // 40, giving X at 40 and 80; otherwise the spacing is 60, putting the last anchor
                // at the right corner.
                if (isSingleInTransformation || isLimitedInTransformation || isConstraintContainer)
                {
                    difference = bounds.Width / (TotalEdgeConnectionPoints + 1);
                }
                else
                {
                    // With no sink anchors TotalEdgeConnectionPoints is 0 and this divides by
                    // zero, giving an infinite spacing for the double result.
                    difference = bounds.Width / TotalEdgeConnectionPoints;
                }
                
                // Sink anchors sit on the top edge of the node; the index is shifted by one so the
                // first anchor is never at the left corner.
                return new Point(bounds.Left + (EdgeConnectionPointIndex + 1) * difference, bounds.Top);
            }
        }

        // Constructors (1) 

        /// <summary>
        /// Initializes a new instance of <see cref="GraphEdgeSinkAnchorViewModel"/> class.
        /// </summary>
        /// <param name="graphEdgeSinkAnchor">The sink anchor shown by this view model.</param>
        /// <param name="graphNodeViewModel">The view model of the node that holds the anchor.</param>
        public GraphEdgeSinkAnchorViewModel(GraphEdgeSinkAnchor graphEdgeSinkAnchor, GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
            :base(graphEdgeSinkAnchor, graphNodeViewModel)
        {
            GraphEdgeSinkAnchor = graphEdgeSinkAnchor;

            // The listener is weak so the node's anchor collection does not keep this view model
            // alive after it is dropped.
            this.AddWeakEventListener(this.GraphNodeViewModel.EdgeSinkAnchors, this.OnEdgeSinkAnchorsCollectionChanged);
        }

        // Event Handlers (1) 

        private void OnEdgeSinkAnchorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("TotalEdgeConnectionPoints");
        }
    }
}
