using System;
using System.ComponentModel;
using System.Windows;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// GraphEdgeAnchorViewModel.
    /// </summary>
    public abstract class GraphEdgeAnchorViewModel : GraphItemViewModel
    {
        /// <summary>
        /// Gets the item associated with this GraphEdgeAnchorViewModel.
        /// </summary>
        public object Item { get { return GraphEdgeAnchor.Item; } }

        /// <summary>
        /// Gets the GraphEdgeAnchor associated with this GraphEdgeAnchorViewModel.
        /// </summary>
        public GraphEdgeAnchor GraphEdgeAnchor { get; private set; }

        /// <summary>
        /// Gets the GraphNodViewModel associated with this GraphEdgeAnchorViewModel.
        /// </summary>
        public GraphNodeViewModel<IDataflowItem> GraphNodeViewModel { get; private set; }

        /// <summary>
        /// Gets the left (x-coordinate) of this GraphEdgeAnchorViewModel.
        /// </summary>
        public double Left
        {
            // The setter only writes to the console and never stores the value, so Left always
            // follows Position; it exists so two-way bindings have a target.
            get { return Position.X; }
            set { Console.WriteLine(value); }
        }

        /// <summary>
        /// Gets the edge connection point total.
        /// </summary>
        public abstract int TotalEdgeConnectionPoints { get; }

        /// <summary>
        /// Gets the edge connection point index.
        /// </summary>
        public abstract int EdgeConnectionPointIndex { get; }

        /// <summary>
        /// Gets the position of this GraphEdgeAnchorViewModel.
        /// </summary>
        public abstract Point Position { get; }

        /// <summary>
        /// Gets the top (y-coordinate) of this GraphEdgeAnchorViewModel.
        /// </summary>
        public double Top
        {
            get { return Position.Y; }
            set { Console.WriteLine(value); }
        }

        /// <summary>
        /// Gets the z-index of this GraphEdgeAnchorViewModel.
        /// </summary>
        public int ZIndex
        {
            get
            {
                // An anchor sits one level above its node when selected, so a selected anchor
                // draws over its own node but ties with a higher node.
                int zIndex = GraphNodeViewModel.ZIndex;
                if (this.IsSelected) zIndex++;

                return zIndex;
            }
        }

        /// <summary>
        /// Gets the corresponding FrameworkItem from the Item.
        /// </summary>
        public override IFrameworkItem FrameworkItem
        {
            get { return Item as IFrameworkItem; }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="GraphEdgeAnchorViewModel"/> class.
        /// </summary>
        /// <param name="graphEdgeAnchor">The anchor shown by this view model.</param>
        /// <param name="graphNodeViewModel">The view model of the node that holds the anchor.</param>
        protected GraphEdgeAnchorViewModel(GraphEdgeAnchor graphEdgeAnchor, GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
            :base(graphNodeViewModel)
        {
            GraphEdgeAnchor = graphEdgeAnchor;
            this.GraphNodeViewModel = graphNodeViewModel;

            // add weak event listener for property changes of the graph node.
            this.AddWeakEventListener(this.GraphNodeViewModel, this.GraphNodeViewModel_PropertyChanged);

            // Anchor index changes move the anchor along the node edge, so Position is raised
            // again for any path bound to it.
            graphEdgeAnchor.AddIndexChangedEventListener(graphEdgeAnchor, this.GraphEdgeAnchor_IndexChanged);
        }

        // Event Handlers (2) 

        private void GraphEdgeAnchor_IndexChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Position");
        }

        /// <summary>
        /// Handles the PropertyChanged event of the graph node view model.
        /// </summary>
        private void GraphNodeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Width":
                case "Left":
                    OnPropertyChanged("Left");
                    OnPropertyChanged("Position");
                    break;
                case "Height":
                case "Top":
                    OnPropertyChanged("Top");
                    OnPropertyChanged("Position");
                    break;
                // Adding or removing anchors changes the spacing along the width, so only the
                // horizontal coordinate moves; Top is not raised here.
                case "EdgeSinkAnchors":
                case "EdgeSourceAnchors":
                    OnPropertyChanged("Left");
                    OnPropertyChanged("Position");
                    break;
                case "ZIndex":
                    OnPropertyChanged("ZIndex");
                    break;
                case "Item":
                    OnPropertyChanged("Item");
                    break;
            }
        }
    }
}
