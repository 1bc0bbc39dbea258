using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixvatro.Utility.Graph;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// GraphEdgeSourceAnchorViewModel.
    /// </summary>
    public class GraphEdgeSourceAnchorViewModel : GraphEdgeAnchorViewModel
    {
        // Public Properties (5) 

        /// <summary>
        /// Gets the AnchorOrientation associated with this GraphEdgeSourceAnchorViewModel.
        /// </summary>
        public AnchorOrientation AnchorOrientation
        {
            get
            {
                // Checks the sink view model, not the source, before comparing with the sink
                // anchor's Left below.
                if (GraphEdgeViewModel == null || GraphEdgeViewModel.SinkAnchorViewModel == null)
                    return AnchorOrientation.Disconnected;

                // A source to the right of its sink faces left; ExtensionPointVerticalSpacing
                // groups anchors by this value.
                if (Left > GraphEdgeViewModel.SinkAnchorViewModel.Left)
                    return AnchorOrientation.LeftFacing;
                if (Left == GraphEdgeViewModel.SinkAnchorViewModel.Left)
                    return AnchorOrientation.CenterFacing;
                return AnchorOrientation.RightFacing;
            }
        }

        /// <summary>
        /// Gets the GraphEdgeSourceAnchor associated with this GraphEdgeSourceAnchorViewModel.
        /// </summary>
        public GraphEdgeSourceAnchor GraphEdgeSourceAnchor { get; private set; }

        /// <summary>
        /// Gets the GraphEdgeViewModel associated with this GraphEdgeSourceAnchorViewModel.
        /// </summary>
        public GraphEdgeViewModel<IDataflowItem> GraphEdgeViewModel
        {
            get
            {
                return this.GraphNodeViewModel.ParentGraph.Edges.FirstOrDefault(item => item.SourceAnchor == GraphEdgeSourceAnchor);
            }
        }

        /// <summary>
        /// Gets the PathData associated with this GraphEdgeSourceAnchor.
        /// </summary>
        public string PathData
        {
            get
            {
                // Invariant culture keeps the decimal point a period, since a comma would split
                // coordinates in the path mini-language.
                string stemBottomPoint = this.GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHalfWidth.ToString(CultureInfo.InvariantCulture)
                    + "," + this.GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHeight.ToString(CultureInfo.InvariantCulture);
                string stemTopPoint = this.GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHalfWidth.ToString(CultureInfo.InvariantCulture) + ",0";
                string rightEndPoint = (this.GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorHalfWidth * 2).ToString(CultureInfo.InvariantCulture) + ",13";
                // Draws a hook from the bottom left up to the peak at half width and down to the
                // bottom right at twice the half width, with its height fixed at 13.
                return "M 0,13" + " L " + stemBottomPoint + " " + stemTopPoint
                    + " " + stemBottomPoint + " " + rightEndPoint;
            }
        }
        
        /// <summary>
        /// Gets the edge connection point index.
        /// </summary>
        public override int EdgeConnectionPointIndex { get { return GraphNodeViewModel.EdgeSourceAnchors.IndexOf(this); } }

        /// <summary>
        /// Gets the edge connection point total.
        /// </summary>
        public override int TotalEdgeConnectionPoints { get { return GraphNodeViewModel.EdgeSourceAnchors.Count; } }

        /// <summary>
        /// Gets the position of this GraphEdgeAnchorViewModel.
        /// </summary>
        public override Point Position
        {
            get
            {
                // Bounds is a copied Rect, so changing its Height here does not resize the node.
                var bounds = GraphNodeViewModel.Bounds;
                // Adjust the source anchor to compensate for the anchor being inside the anchor hook 

                bounds.Height = GraphNodeViewModel.IsExpanded ? GraphNodeViewModel.Height
                    : (GraphNodeViewModel.CollapsedHeight + GraphNodeViewModel.ParentGraph.LayoutConstants.SourceAnchorDistanceFromCollapsedNode);
                // Always spaced with a gap at both ends: width 90 and 2 anchors gives X at 30 and
                // 60 from the left.
                double difference = bounds.Width / (TotalEdgeConnectionPoints + 1);
                // Source anchors sit on the bottom edge; a collapsed node uses its collapsed
                // height plus the hook distance, so Bottom moves when IsExpanded changes.
                return new Point(bounds.Left + (EdgeConnectionPointIndex + 1) * difference, bounds.Bottom);
            }
        }

        // Constructors (1) 

        /// <summary>
        /// Initializes a new instance of <see cref="GraphEdgeSourceAnchorViewModel"/> class.
        /// </summary>
        /// <param name="graphEdgeSourceAnchor">The source anchor shown by this view model.</param>
        /// <param name="graphNodeViewModel">The view model of the node that holds the anchor.</param>
        public GraphEdgeSourceAnchorViewModel(GraphEdgeSourceAnchor graphEdgeSourceAnchor, GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
            : base(graphEdgeSourceAnchor, graphNodeViewModel)
        {
            GraphEdgeSourceAnchor = graphEdgeSourceAnchor;

            this.AddWeakEventListener(this.GraphNodeViewModel, this.OnGraphNodeViewModelPropertyChanged);
            this.AddWeakEventListener(this.GraphNodeViewModel.EdgeSourceAnchors, this.OnEdgeSourceAnchorsCollectionChanged);
            // Listens to its own changes so a selection change also raises ZIndex, which depends
            // on IsSelected.
            this.AddWeakEventListener(this, this.OnGraphEdgeSourceAnchorViewModelPropertyChanged);
        }

        // Public Methods (1) 

        /// <summary>
        /// Called when the GraphEdgeViewModel for this GraphEdgeSourceAnchorViewModel is updated. 
        /// </summary>
        public void UpdateGraphEdgeViewModel()
        {
            OnPropertyChanged("GraphEdgeViewModel");
        }

        // Event Handlers (3) 

        private void OnEdgeSourceAnchorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("TotalEdgeConnectionPoints");
        }

        private void OnGraphNodeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
            {
                OnPropertyChanged("Top");
                OnPropertyChanged("Position");
            }
        }

        private void OnGraphEdgeSourceAnchorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                OnPropertyChanged("ZIndex");
            }
        }
    }
}
