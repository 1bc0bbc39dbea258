using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Ixvatro.Flow.AST;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls.ViewModel;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// GraphNodeViewModel.
    /// </summary>
    public class GraphNodeViewModel<T> : GraphItemViewModel where T : class
    {
        private double _left;
        private double _top;
        private double _width;
        private double _height;
        private int _zIndex;
        private bool _isExpanded = true;
        private double _collapsedHeight;
        private bool _hasSelectedEdge;
        private bool _isObscuringOrImpersonating;
        private string _isObscuringOrImpersonatingMessage;

        /// <summary>
        /// Initializes a new instance of <see cref="GraphNodeViewModel{T}"/> class.
        /// </summary>
        /// <param name="graphNode">The node shown by this view model.</param>
        /// <param name="treeParent">The parent view model, the graph view model holding the node.</param>
        public GraphNodeViewModel(GraphNode<T> graphNode, ViewModelBase treeParent)
            : base(treeParent)
        {
            GraphNode = graphNode;
            EdgeSourceAnchors = new ObservableCollection<GraphEdgeSourceAnchorViewModel>();
            EdgeSinkAnchors = new ObservableCollection<GraphEdgeSinkAnchorViewModel>();

            // A new node starts at the minimum size of its kind.
            LayoutConstants layoutConstants = ParentGraph.LayoutConstants;
            _width = IsContainer ? layoutConstants.MinimumContainerWidth : layoutConstants.MinimumNodeWidth;
            _height = IsContainer ? layoutConstants.MinimumContainerHeight : layoutConstants.MinimumNodeHeight;

            if (IsContainer)
            {
                NestedGraph = new GraphViewModel<T>(Item as Graph<T>, this, layoutConstants);
            }

            // The anchors already on the node are taken as if just added, then kept in step.
            GraphNodeEdgeSourceAnchors_CollectionChanged(GraphNode.EdgeSourceAnchors,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, GraphNode.EdgeSourceAnchors.ToList(), 0));
            GraphNodeEdgeSinkAnchors_CollectionChanged(GraphNode.EdgeSinkAnchors,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, GraphNode.EdgeSinkAnchors.ToList(), 0));
            AddWeakEventListener(GraphNode.EdgeSourceAnchors, GraphNodeEdgeSourceAnchors_CollectionChanged);
            AddWeakEventListener(GraphNode.EdgeSinkAnchors, GraphNodeEdgeSinkAnchors_CollectionChanged);
        }

        // Public Properties

        /// <summary>
        /// Gets the GraphNode associated with this GraphNodeViewModel.
        /// </summary>
        public GraphNode<T> GraphNode { get; private set; }

        /// <summary>
        /// Gets the item of the GraphNode: a model item, or a nested graph for a container.
        /// </summary>
        public T Item
        {
            get { return GraphNode.Item; }
        }

        /// <summary>
        /// Gets the model item: the container of a nested graph, otherwise the Item itself.
        /// </summary>
        public override IFrameworkItem FrameworkItem
        {
            get
            {
                DataflowGraph dataflowGraph = Item as DataflowGraph;
                return dataflowGraph != null ? dataflowGraph.Container : Item as IFrameworkItem;
            }
        }

        /// <summary>
        /// Gets the graph view model that holds this node.
        /// </summary>
        public GraphViewModel<T> ParentGraph
        {
            get { return TreeParent as GraphViewModel<T>; }
        }

        /// <summary>
        /// Gets whether this node shows a container, whose Item is a nested graph.
        /// </summary>
        public bool IsContainer
        {
            get { return Item is Graph<T>; }
        }

        /// <summary>
        /// Gets the view model of the nested graph of a container; null for other nodes.
        /// </summary>
        public GraphViewModel<T> NestedGraph { get; private set; }

        /// <summary>
        /// Gets the view models of the node's source anchors, in the node's order.
        /// </summary>
        public ObservableCollection<GraphEdgeSourceAnchorViewModel> EdgeSourceAnchors { get; private set; }

        /// <summary>
        /// Gets the view models of the node's sink anchors, in the node's order.
        /// </summary>
        public ObservableCollection<GraphEdgeSinkAnchorViewModel> EdgeSinkAnchors { get; private set; }

        public double Left
        {
            get { return _left; }
            set
            {
                if (_left != value)
                {
                    _left = value;
                    OnPropertyChanged("Left");
                }
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    OnPropertyChanged("Top");
                }
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Gets the left, top, width and height of this node.
        /// </summary>
        public Rect Bounds
        {
            get { return new Rect(Left, Top, Width, Height); }
        }

        public int ZIndex
        {
            get { return _zIndex; }
            set
            {
                if (_zIndex != value)
                {
                    _zIndex = value;
                    OnPropertyChanged("ZIndex");
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the node's header while it is collapsed.
        /// </summary>
        public double CollapsedHeight
        {
            get { return _collapsedHeight; }
            set
            {
                if (_collapsedHeight != value)
                {
                    _collapsedHeight = value;
                    OnPropertyChanged("CollapsedHeight");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether an edge leaving this node is selected.
        /// </summary>
        public bool HasSelectedEdge
        {
            get { return _hasSelectedEdge; }
            set
            {
                if (_hasSelectedEdge != value)
                {
                    _hasSelectedEdge = value;
                    OnPropertyChanged("HasSelectedEdge");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this node covers, or lies inside, a node that is not its relative.
        /// </summary>
        public bool IsObscuringOrImpersonating
        {
            get { return _isObscuringOrImpersonating; }
            set
            {
                if (_isObscuringOrImpersonating != value)
                {
                    _isObscuringOrImpersonating = value;
                    OnPropertyChanged("IsObscuringOrImpersonating");
                }
            }
        }

        /// <summary>
        /// Gets or sets the text that tells which nodes overlap.
        /// </summary>
        public string IsObscuringOrImpersonatingMessage
        {
            get { return _isObscuringOrImpersonatingMessage; }
            set
            {
                if (_isObscuringOrImpersonatingMessage != value)
                {
                    _isObscuringOrImpersonatingMessage = value;
                    OnPropertyChanged("IsObscuringOrImpersonatingMessage");
                }
            }
        }

        /// <summary>
        /// Gets the number of source anchors whose edge runs to the left.
        /// </summary>
        public int LeftFacingSourceAnchorCount
        {
            get { return EdgeSourceAnchors.Count(anchor => anchor.AnchorOrientation == AnchorOrientation.LeftFacing); }
        }

        /// <summary>
        /// Gets the number of source anchors whose edge runs to the right.
        /// </summary>
        public int RightFacingSourceAnchorCount
        {
            get { return EdgeSourceAnchors.Count(anchor => anchor.AnchorOrientation == AnchorOrientation.RightFacing); }
        }

        /// <summary>
        /// Gets whether no edge of the parent graph ends at this node.
        /// </summary>
        public bool IsRootNode
        {
            get { return !ParentGraph.Edges.Any(edge => edge.Sink == GraphNode); }
        }

        /// <summary>
        /// Gets the type name of the model item.
        /// </summary>
        public string NodeTypeName
        {
            get { return FrameworkItem.GetType().Name; }
        }

        /// <summary>
        /// Gets the name of the container that this node shows.
        /// </summary>
        public string RootContainerName
        {
            get
            {
                IReferenceableItem container = FrameworkItem as IReferenceableItem;
                return container != null ? container.Name : null;
            }
        }

        // Public Methods

        /// <summary>
        /// Grows a node that is no container to at least the minimum node size before auto layout.
        /// A container keeps the size that the layout of its nested graph gave it.
        /// </summary>
        public void ResizeNode(LayoutConstants layoutConstants)
        {
            if (!IsContainer)
            {
                Width = Math.Max(Width, layoutConstants.MinimumNodeWidth);
                Height = Math.Max(Height, layoutConstants.MinimumNodeHeight);
            }
        }

        /// <summary>
        /// Tells the anchors to take their positions again.
        /// </summary>
        public void RecalculateAnchors()
        {
            OnPropertyChanged("EdgeSourceAnchors");
            OnPropertyChanged("EdgeSinkAnchors");
        }

        /// <summary>
        /// Moves the model item of this node to another graph. The node leaves its own graph, and
        /// the new graph builds new view models for the item and all it holds.
        /// </summary>
        public void Reparent(Graph<T> newGraph)
        {
            T item = FrameworkItem as T;

            GraphNode.Graph.RemoveNode(GraphNode);
            newGraph.AddNode(item);
        }

        /// <summary>
        /// Gets this node, then each node of the nested graph with its own descendants, depth first.
        /// </summary>
        public List<GraphNodeViewModel<T>> GetAllDescendantsAndSelf()
        {
            List<GraphNodeViewModel<T>> result = new List<GraphNodeViewModel<T>> { this };

            if (NestedGraph != null)
            {
                foreach (GraphNodeViewModel<T> node in NestedGraph.Nodes)
                {
                    result.AddRange(node.GetAllDescendantsAndSelf());
                }
            }

            return result;
        }

        /// <summary>
        /// Gets this node, then the container node holding its graph, and so outward.
        /// </summary>
        public IEnumerable<GraphNodeViewModel<T>> GetAllAncestorsAndSelf()
        {
            for (GraphNodeViewModel<T> node = this; node != null; node = node.ParentGraph.TreeParent as GraphNodeViewModel<T>)
            {
                yield return node;
            }
        }

        public bool IsAncestorOf(GraphNodeViewModel<T> node)
        {
            return node != this && node.GetAllAncestorsAndSelf().Contains(this);
        }

        public bool IsDescendantOf(GraphNodeViewModel<T> node)
        {
            return node.IsAncestorOf(this);
        }

        /// <summary>
        /// Takes the anchor view models of this node off the parent graph.
        /// </summary>
        public override void Deleting()
        {
            base.Deleting();

            foreach (GraphEdgeAnchorViewModel anchorViewModel in EdgeSourceAnchors.Concat<GraphEdgeAnchorViewModel>(EdgeSinkAnchors))
            {
                ParentGraph.Items.Remove(anchorViewModel);
            }
        }

        // Event Handlers

        private void GraphNodeEdgeSourceAnchors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateAnchorViewModels(EdgeSourceAnchors, e,
                anchor => new GraphEdgeSourceAnchorViewModel((GraphEdgeSourceAnchor)anchor, this as GraphNodeViewModel<IDataflowItem>));
            OnPropertyChanged("EdgeSourceAnchors");
        }

        private void GraphNodeEdgeSinkAnchors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateAnchorViewModels(EdgeSinkAnchors, e,
                anchor => new GraphEdgeSinkAnchorViewModel((GraphEdgeSinkAnchor)anchor, this as GraphNodeViewModel<IDataflowItem>));
            OnPropertyChanged("EdgeSinkAnchors");
        }

        /// <summary>
        /// Keeps the anchor view models in step with the node's anchors. Each one is also an item of
        /// the parent graph, so the surface shows it.
        /// </summary>
        private void UpdateAnchorViewModels<TViewModel>(ObservableCollection<TViewModel> viewModels, NotifyCollectionChangedEventArgs e,
            Func<GraphEdgeAnchor, TViewModel> createViewModel) where TViewModel : GraphEdgeAnchorViewModel
        {
            IEnumerable<TViewModel> oldViewModels = e.Action == NotifyCollectionChangedAction.Reset
                ? viewModels.ToList()
                : viewModels.Where(viewModel => e.OldItems != null && e.OldItems.Contains(viewModel.GraphEdgeAnchor)).ToList();

            foreach (TViewModel viewModel in oldViewModels)
            {
                viewModels.Remove(viewModel);
                ParentGraph.Items.Remove(viewModel);
            }

            if (e.NewItems != null)
            {
                int index = e.NewStartingIndex;
                foreach (GraphEdgeAnchor anchor in e.NewItems)
                {
                    TViewModel viewModel = createViewModel(anchor);
                    viewModels.Insert(index++, viewModel);
                    ParentGraph.Items.Add(viewModel);
                }
            }
        }
    }
}
