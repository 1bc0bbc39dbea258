using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
	/// GraphEdgeViewModel.
    /// </summary>
    public class GraphEdgeViewModel<T> : GraphItemViewModel where T:class
    {
        private readonly GraphEdge<T> _graphEdge;
        private GraphNodeViewModel<T> _graphSourceNodeViewModel;
        private GraphNodeViewModel<T> _graphSinkNodeViewModel;
        private GraphEdgeSourceAnchorViewModel _graphSourceAnchorViewModel;
        private GraphEdgeSinkAnchorViewModel _graphSinkAnchorViewModel;

        /// <summary>
        /// Initializes a new instance of <see cref="GraphEdgeViewModel{T}"/> class.
        /// </summary>
        /// <param name="graphEdge">The edge shown by this view model.</param>
        /// <param name="treeParent">The parent view model, usually the graph view model.</param>
        public GraphEdgeViewModel(GraphEdge<T> graphEdge, ViewModelBase treeParent)
            :base(treeParent)
        {
            _graphEdge = graphEdge;
            // Graph is null when the parent is not a GraphViewModel of the same type, and
            // InitializeViewModel would then throw.
            Graph = treeParent as GraphViewModel<T>;

            InitializeViewModel();
        }

        private void InitializeViewModel()
        {
            _graphSourceNodeViewModel = Graph.GetGraphNodeViewModel(Source);
            _graphSinkNodeViewModel = Graph.GetGraphNodeViewModel(Sink);

            // Anchor view models are looked up only when both end nodes have view models;
            // otherwise they stay null and no path is generated.
            if (_graphSourceNodeViewModel != null && _graphSinkNodeViewModel != null)
            {
                _graphSourceAnchorViewModel = _graphSourceNodeViewModel.EdgeSourceAnchors.FirstOrDefault(
                    item => item.GraphEdgeSourceAnchor == SourceAnchor);
                _graphSinkAnchorViewModel = _graphSinkNodeViewModel.EdgeSinkAnchors.FirstOrDefault(
                    item => item.GraphEdgeSinkAnchor == SinkAnchor);
            }

            if (_graphSourceAnchorViewModel != null && _graphSinkAnchorViewModel != null)
            {
                // Both anchors share one handler; any Position change of either end rebuilds the
                // path and arrowhead.
                this.AddWeakEventListener(_graphSourceAnchorViewModel, this.GraphAnchorViewModel_PropertyChanged);
                this.AddWeakEventListener(_graphSinkAnchorViewModel, this.GraphAnchorViewModel_PropertyChanged);

                GeneratePaths();
            }
        }

        private void GraphAnchorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
                GeneratePaths();
            }
        }

        /// <summary>
        /// Gets or sets the modeling graph associated with this GraphNodeViewModel.
        /// </summary>
        public GraphViewModel<T> Graph { get; private set; }

        /// <summary>
        /// Gets the GraphEdge associated with this GraphEdgeViewModel.
        /// </summary>
        public GraphEdge<T> Edge { get { return _graphEdge; } }

        /// <summary>
        /// Gets the source GraphNode associated with this GraphEdgeViewModel.
        /// </summary>
        public GraphNode<T> Source { get { return _graphEdge.Source; } }

        /// <summary>
        /// Gets the sink GraphNode associated with this GraphEdgeViewModel.
        /// </summary>
        public GraphNode<T> Sink { get { return _graphEdge.Sink; } }

        /// <summary>
        /// Gets the source data associated with this GraphEdgeViewModel.
        /// </summary>
        public object SourceData { get { return _graphEdge.SourceData; } }

        /// <summary>
        /// Gets the sink data associated with this GraphEdgeViewModel.
        /// </summary>
        public object SinkData { get { return _graphEdge.SinkData; } }

        /// <summary>
        /// Gets the source GraphEdgeSourceAnchorViewModel associated with this GraphEdgeViewModel.
        /// </summary>
        public GraphEdgeSourceAnchorViewModel SourceAnchorViewModel { get { return _graphSourceAnchorViewModel; } }

        /// <summary>
        /// Gets the sink GraphEdgeSinkAnchorViewModel associated with this GraphEdgeViewModel.
        /// </summary>
        public GraphEdgeSinkAnchorViewModel SinkAnchorViewModel { get { return _graphSinkAnchorViewModel; } }

        /// <summary>
        /// Gets the source GraphEdgeSourceAnchor associated with this GraphEdgeViewModel.
        /// </summary>
        public GraphEdgeSourceAnchor SourceAnchor { get { return _graphEdge.SourceAnchor; } }

        /// <summary>
        /// Gets the sink GraphEdgeSinkAnchor associated with this GraphEdgeViewModel.
        /// </summary>
        public GraphEdgeSinkAnchor SinkAnchor { get { return _graphEdge.SinkAnchor; } }

        /// <summary>
        /// Gets the label associated with this GraphEdgeViewModel.
        /// </summary>
        public string Label { get { return _graphEdge.Label; } }

        /// <summary>
        /// Gets or sets the path string.
        /// </summary>
        public string PathData { get; set; }

        /// <summary>
        /// Gets or sets the arrowhead data string.
        /// </summary>
        public string ArrowheadData { get; set; }

        /// <summary>
        /// Gets the corresponding FrameworkItem from the sink data of the edge.
        /// </summary>
        public override IFrameworkItem FrameworkItem
        {
            get { return Edge.SinkData as IFrameworkItem; }
        }

        /// <summary>
        /// Gets the z-index of this GraphEdgeViewModel.
        /// </summary>
        public int ZIndex 
        {
            get
            {
                // Edges always sit far behind nodes and anchors so lines never cover them.
                return -100;
            }
        }

        /// <summary>
        /// Called when a selected model item is deleted.
        /// </summary>
        /// <param name="confirm">True if the user is asked for confirmation before deleting the selected item.</param>
        public override void Delete(bool confirm)
        {
            // The model edge is removed only after related selection is cleared, since the source
            // anchor and node flags must be reset while they are still reachable.
            base.Delete(confirm);

            // Preprocess before deleting edge.
            SelectRelatedNodes(false);
            
            // Delete edge.
            this.Source.Graph.RemoveEdge(_graphEdge);

            // The edge is already gone from the graph, so this tells bindings that the anchor's
            // edge lookup now returns null.
            SourceAnchorViewModel.UpdateGraphEdgeViewModel();

            // Select the source node when the edge is deleted.
            _graphSourceNodeViewModel.IsSelected = true;
        }

        /// <summary>
        /// Selects (or deselects) source nodes when the edge is selected (or deselected).
        /// </summary>
        /// <param name="isSelected">If True the related nodes are selected.</param>
        public void SelectRelatedNodes(bool isSelected)
        {
            SourceAnchorViewModel.IsSelected = isSelected;
            _graphSourceNodeViewModel.HasSelectedEdge = isSelected;
        }

        private void GeneratePaths()
        {
            if (_graphSourceAnchorViewModel != null && _graphSinkAnchorViewModel != null && _graphSourceNodeViewModel != null && _graphSinkNodeViewModel != null)
            {
                CreatePath(_graphSourceAnchorViewModel.Position,
                    _graphSinkAnchorViewModel.Position,
                    _graphSourceNodeViewModel.Bounds,
                    _graphSinkNodeViewModel.Bounds
                    );         
    
                CreateArrowhead(_graphSinkAnchorViewModel.Position);
            }
        }
       
        /// <summary>
        /// Gets the vertical spacing of the first bend of the edge below its source anchor.
        /// </summary>
        public double ExtensionPointVerticalSpacing
        {
            get
            {
                // Left-facing anchors are counted from the first, so each later one drops by one
                // multiplier step to keep parallel horizontal runs from overlapping.
                if (_graphSourceAnchorViewModel.AnchorOrientation == AnchorOrientation.LeftFacing)
                {
                    int i = 0;
                    foreach (var connection in _graphSourceNodeViewModel.EdgeSourceAnchors.Where(anchor => anchor.AnchorOrientation == AnchorOrientation.LeftFacing))
                    {
                        if (connection == _graphSourceAnchorViewModel)
                        {
                            return Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing + i * Graph.LayoutConstants.AnchorHorizontalSpacingMultiplier;
                        }
                        i++;
                    }                  
                }

                if (_graphSourceAnchorViewModel.AnchorOrientation == AnchorOrientation.RightFacing)
                {
                    // Right-facing anchors count down from the last, so the outermost one gets the
                    // deepest bend; with 3 of them the first gets index 2.
                    int i = _graphSourceNodeViewModel.RightFacingSourceAnchorCount - 1;
                    foreach (var connection in _graphSourceNodeViewModel.EdgeSourceAnchors.Where(anchor => anchor.AnchorOrientation == AnchorOrientation.RightFacing))
                    {
                        if (connection == _graphSourceAnchorViewModel)
                        {
                            return Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing + i * Graph.LayoutConstants.AnchorHorizontalSpacingMultiplier;
                        }
                        i--;
                    }                                   
                }
                // Centered or disconnected anchors use the plain minimum spacing.
                return Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing;
            }
        }
        
        private void CreatePath(Point sourceAnchorPosition, Point sinkAnchorPosition, Rect sourceNodeBounds, Rect sinkNodeBounds)
        {
            string pathData = "M " + sourceAnchorPosition.ToString(CultureInfo.InvariantCulture);

            // Don't draw jig-jagged edges if nodes don't overlap
            if (((sourceNodeBounds.Bottom + Graph.LayoutConstants.GraphEdgeMinimumVerticalNodeSpacing + Graph.LayoutConstants.SinkAnchorDisplaySpacing) <= sinkNodeBounds.Top))
            {
                Point belowSource = new Point(sourceAnchorPosition.X, sourceAnchorPosition.Y + ExtensionPointVerticalSpacing);
                Point aboveSink = new Point(sinkAnchorPosition.X, belowSource.Y);

                pathData = pathData + " L " + belowSource.ToString(CultureInfo.InvariantCulture) + " L " + aboveSink.ToString(CultureInfo.InvariantCulture)
                    + " L " + sinkAnchorPosition.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // Otherwise the edge goes down, across to a middle column, up to above the sink,
                // across, then down, routing around both nodes.
                Point belowSource = new Point(sourceAnchorPosition.X, sourceAnchorPosition.Y + Graph.LayoutConstants.GraphEdgeMinimumVerticalNodeSpacing + ExtensionPointVerticalSpacing);
                Point middle = new Point(GetMiddleXPosition(sourceNodeBounds, sinkNodeBounds), belowSource.Y);
                Point middleAboveSink = new Point(middle.X, sinkAnchorPosition.Y - Graph.LayoutConstants.GraphEdgeMinimumVerticalNodeSpacing);
                Point aboveSink = new Point(sinkAnchorPosition.X, middleAboveSink.Y);

                pathData = pathData + " L " + belowSource.ToString(CultureInfo.InvariantCulture) + " L " + middle.ToString(CultureInfo.InvariantCulture) + " L " + middleAboveSink.ToString(CultureInfo.InvariantCulture)
                    + " L " + aboveSink.ToString(CultureInfo.InvariantCulture) + " L " + sinkAnchorPosition.ToString(CultureInfo.InvariantCulture);
            }

            PathData = pathData;
            OnPropertyChanged("PathData");
        }

        private double GetMiddleXPosition(Rect sourceNodeBounds, Rect sinkNodeBounds)
        {
            // The middle column is halfway through the horizontal gap between the nodes, e.g. sink
            // right at 100 and source left at 200 gives X 150.
            if ((sinkNodeBounds.Right + Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing <= sourceNodeBounds.Left))
            { // sink is to the left of source
                return (sinkNodeBounds.Right + sourceNodeBounds.Left) / 2;
            }
            else if ((sourceNodeBounds.Right + Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing <= sinkNodeBounds.Left))
            { // sink is to the right of source
                return (sourceNodeBounds.Right + sinkNodeBounds.Left) / 2;
            }
            else
            { // nothing is to the right
                // With no gap wide enough, the route goes past the right side of both nodes plus
                // the minimum spacing.
                return Rect.Union(sourceNodeBounds, sinkNodeBounds).Right + Graph.LayoutConstants.GraphEdgeMinimumHorizontalNodeSpacing;
            } 
        }     

        private void CreateArrowhead(Point sinkAnchorPosition)
        {
            // A 7 by 7 V opening upward with its tip on the sink anchor, since edges enter sinks
            // from above.
            ArrowheadData = "M " + new Point(sinkAnchorPosition.X - 7, sinkAnchorPosition.Y - 7).ToString(CultureInfo.InvariantCulture)
                + " L " + sinkAnchorPosition.ToString(CultureInfo.InvariantCulture)
                + " L " + new Point(sinkAnchorPosition.X + 7, sinkAnchorPosition.Y - 7).ToString(CultureInfo.InvariantCulture);
            OnPropertyChanged("ArrowheadData");
        }
    }
}
