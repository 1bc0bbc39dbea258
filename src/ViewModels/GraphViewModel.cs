/*
 * Wraps a Graph<T> as a WPF view model. It builds node, edge and container view models from the
 * graph's collections, then keeps them in step through collection-change listeners, so model edits
 * show on the surface. Drops come in through DropDataObject, which either creates a new model node
 * from a dragged Type or moves an existing node view model into this graph. Both paths end in
 * CreateNodeViewModel, which reads the static drop point, creation flag and bounds queue that the
 * drop code fills first. AutoLayout lays out nested graphs innermost first with MSAGL, then sizes
 * each container node to fit its contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Source;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls.Command;
using Ixvatro.Windows.Controls.Naming;
using Ixvatro.Windows.Controls.ViewModel;
using System.Linq;
using System.Windows.Input;
using Ixvatro.Languages.Biml;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.Msagl;
using Microsoft.Msagl.Splines;
using Point=System.Windows.Point;
using Ixvatro.Flow.AST;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// A ViewModel for a graph
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GraphViewModel<T> : ViewModelBase where T : class
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphViewModel{T}" /> class.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="treeParent">The tree parent.</param>
        /// <param name="layoutConstants">The layout constants.</param>
        public GraphViewModel(Graph<T> graph,
                              ViewModelBase treeParent,
                              LayoutConstants layoutConstants)
            : base(treeParent)
        {
            // Graph must be set before InitializeViewModel runs, because that method reads
            // Graph.Nodes and Graph.Edges.
            Graph = graph;
            AutoLayout = new DelegateCommand(OnAutoLayout);

            // A new graph view model shows itself until another graph is zoomed into.
            _zoomedGraphViewModel = this;

            // Only the root graph's value is ever read: LayoutConstants always resolves through
            // RootGraph, so a nested graph ignores the constants passed to it here.
            RootLayoutConstants = layoutConstants;

            InitializeViewModel();
        }

        private void InitializeViewModel()
        {
            // Items holds nodes and edges together; Containers holds the nested graph of each
            // container node. All four collections start empty here, and the two collection
            // handlers keep them in step afterwards.
            Nodes = new ObservableCollection<GraphNodeViewModel<T>>();
            Edges = new ObservableCollection<GraphEdgeViewModel<T>>();
            Items = new ObservableCollection<GraphItemViewModel>();
            Containers = new ObservableCollection<GraphViewModel<T>>();

            foreach (GraphNode<T> graphNode in Graph.Nodes)
            {
                // CreateNodeViewModel may take position and size from the static drop state, so a
                // nested graph built during a drop places its nodes from that state.
                GraphNodeViewModel<T> newChild = CreateNodeViewModel(graphNode, this);

                Nodes.Add(newChild);
                Items.Add(newChild);

                if (newChild.IsContainer)
                {
                    Containers.Add(newChild.NestedGraph);
                }
            }
            // Listening starts only after the existing nodes are copied, so nodes already in the
            // graph are not mirrored a second time.
            AddWeakEventListener(Graph.Nodes, Nodes_CollectionChanged);

            // Edges are copied only after every node view model exists, following the same pattern
            // as nodes but without containers.
            foreach (GraphEdge<T> graphEdge in Graph.Edges)
            {
                GraphEdgeViewModel<T> newChild = new GraphEdgeViewModel<T>(graphEdge, this);

                Edges.Add(newChild);
                Items.Add(newChild);
            }
            AddWeakEventListener(Graph.Edges, Edges_CollectionChanged);
        }

        /// <summary>
        /// Drags the drop data object.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <param name="performDrop">if set to <c>true</c> [perform drop].</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="droppedNodeLocation">The dropped node location.</param>
        /// <param name="newGraphNodeViewModel">The new graph node view model.</param>
        /// <returns></returns>
        public DragDropEffects DropDataObject(IDataObject dataObject,
                                              bool performDrop,
                                              IFrameworkItem parentItem,
                                              Point droppedNodeLocation,
                                              out GraphNodeViewModel<T> newGraphNodeViewModel)
        {
            // This field is static and shared by every GraphViewModel<T> of the same T, so it must
            // be set before either drop path below. PopulateDroppedViewModels and
            // CreateNodeViewModel read it later.
            _droppedNodeLocation = droppedNodeLocation;

            // A dragged Type means a new model object of that type is to be created; otherwise the
            // drag may carry an existing node view model to move.
            Type draggedType = GetDraggedType(dataObject);
            if (draggedType != null)
            {
                // Returns at once, so the move path is not tried when a Type was found.
                return OnDragDropType(draggedType, performDrop, parentItem, out newGraphNodeViewModel);
            }

            // The out value stays null on the move path; only the creation path yields a new view
            // model.
            newGraphNodeViewModel = null;

            GraphNodeViewModel<T> graphNodeViewModel = GetDraggedObject<GraphNodeViewModel<T>>(dataObject);
            if (graphNodeViewModel != null)
            {
                return OnDragDropGraphNodeViewModel(graphNodeViewModel, performDrop);
            }

            // Any other payload is refused.
            return DragDropEffects.None;
        }

        private static Type GetDraggedType(IDataObject dataObject)
        {
            // At run time Type objects are instances of System.RuntimeType, so a Type placed in a
            // data object is stored under that class. GetData is asked for that format and the
            // result is cast back to Type.
            const string runtimeType = "System.RuntimeType";
            return dataObject.GetData(Type.GetType(runtimeType)) as Type;
        }

        private static TObject GetDraggedObject<TObject>(IDataObject dataObject) where TObject : class
        {
            // Reads data stored under the object's type name. Null when the drag carries anything
            // else.
            return dataObject.GetData(typeof(TObject)) as TObject;
        }

        /// <summary>
        /// Static, so shared by all instances for one T. It is true only while AddNodeOfType is
        /// inside Graph.AddNode, and it tells CreateNodeViewModel to place the new node at the drop
        /// point instead of using queued bounds.
        /// </summary>
        static bool _isCreatingNewNode;

        /// <summary>
        /// Last drop point given to DropDataObject, shared by all instances for one T.
        /// </summary>
        static Point _droppedNodeLocation;

        /// <summary>
        /// Called when [drag drop type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="performDrop">if set to <c>true</c> [perform drop].</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="newGraphNodeViewModel">The new graph node view model.</param>
        /// <returns></returns>
        public DragDropEffects OnDragDropType(Type type, bool performDrop, IFrameworkItem parentItem, out GraphNodeViewModel<T> newGraphNodeViewModel)
        {
            // When performDrop is false this only reports the effect; the node is created only
            // when performDrop is true.
            newGraphNodeViewModel = null;

            // The type is accepted only when this graph is a DataflowGraph that allows it and a
            // parent for the new model object is given.
            if (CanDropItemOfType(type) && parentItem != null)
            {
                if (performDrop)
                {
                    newGraphNodeViewModel = AddNodeOfType(type, parentItem);
                }

                // Move is reported for both the check and the actual drop.
                return DragDropEffects.Move;
            }

            return DragDropEffects.None;
        }

        private GraphNodeViewModel<T> AddNodeOfType(Type type, IFrameworkItem parentItem)
        {
            // newNode stays null when the type has no public constructor taking a single
            // IFrameworkItem, or when the created object is not a T.
            T newNode = default(T);
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(IFrameworkItem) });
            if (ctor != null)
            {
                // The parent item goes to the constructor, and the name and defaults are applied
                // before the node joins the graph.
                newNode = ctor.Invoke(new object[] { parentItem }) as T;
                InitializeValues(newNode);
            }

            // The flag brackets AddNode so that the view model built by the Nodes Add handler is
            // placed at _droppedNodeLocation rather than at queued move bounds.
            _isCreatingNewNode = true;

            Graph.AddNode(newNode);

            // Looks up the view model that the collection handler built for this node. The lookup
            // succeeds only if that handler already ran inside AddNode; otherwise the result is
            // null.
            GraphNodeViewModel<T> graphNodeViewModel = Items.FirstOrDefault(item => item.FrameworkItem == newNode) as GraphNodeViewModel<T>;
            if (graphNodeViewModel != null)
            {
                // Raises a property change named PropertyChangeNotificationTarget on the new model
                // item.
                graphNodeViewModel.FrameworkItem.ForceNotifyPropertyChanged("PropertyChangeNotificationTarget");
            }

            _isCreatingNewNode = false;

            return graphNodeViewModel;
        }

        /// <summary>
        /// Gives a node that is about to be added a generated name and type-specific defaults. Only
        /// items that are IReferenceableItem are changed.
        /// </summary>
        private void InitializeValues(T node)
        {
            IReferenceableItem referenceableItem = node as IReferenceableItem;
            if (referenceableItem != null)
            {
                // This runs before the node is added, so Count + 1 is the position the node will
                // take: with 3 nodes already present, the generator gets 4.
                referenceableItem.Name = NameGenerator.Generate(referenceableItem as INamedNode, Graph.Nodes.Count + 1);

                AstContainerTaskBaseNode containerTaskNode = referenceableItem as AstContainerTaskBaseNode;
                AstRetryContainerTaskNode retryContainerTaskNode = referenceableItem as AstRetryContainerTaskNode;
                AstMergeTaskNode mergeTaskNode = referenceableItem as AstMergeTaskNode;
                AstFileSystemTaskNode fileSystemTaskNode = referenceableItem as AstFileSystemTaskNode;
                AstFtpTaskNode ftpTaskNode = referenceableItem as AstFtpTaskNode;
                AstXmlTaskNode xmlTaskNode = referenceableItem as AstXmlTaskNode;
                AstTransferLoginsTaskNode transferLoginsTaskNode = referenceableItem as AstTransferLoginsTaskNode;
                AstBackupDatabaseTaskNode backupDatabaseTaskNode = referenceableItem as AstBackupDatabaseTaskNode;
                AstCheckDatabaseIntegrityTaskNode checkDatabaseIntegrityTaskNode = referenceableItem as AstCheckDatabaseIntegrityTaskNode;
                AstReorganizeIndexTaskNode reorganizeIndexTaskNode = referenceableItem as AstReorganizeIndexTaskNode;
                AstRebuildIndexTaskNode rebuildIndexTaskNode = referenceableItem as AstRebuildIndexTaskNode;
                AstUpdateStatisticsTaskNode updateStatisticsTaskNode = referenceableItem as AstUpdateStatisticsTaskNode;
                AstShrinkDatabaseTaskNode shrinkDatabaseTaskNode = referenceableItem as AstShrinkDatabaseTaskNode;
                AstMergeJoinNode mergeJoinNode = referenceableItem as AstMergeJoinNode;
                AstScriptTaskNode scriptTaskNode = referenceableItem as AstScriptTaskNode;
                AstScriptComponentSourceNode sourceScriptNode = referenceableItem as AstScriptComponentSourceNode;
                AstScriptComponentTransformationNode transformationScriptNode = referenceableItem as AstScriptComponentTransformationNode;
                AstScriptComponentDestinationNode destinationScriptNode = referenceableItem as AstScriptComponentDestinationNode;

                // The chain uses else-if, so at most one branch runs. A type that matched several
                // of these casts would get only the earliest branch's defaults.
                if (containerTaskNode != null)
                {
                    containerTaskNode.ConstraintMode = ContainerConstraintMode.Linear;
                }
                else if (retryContainerTaskNode != null)
                {
                    retryContainerTaskNode.RetryCount = 1;
                }
                else if (mergeTaskNode != null)
                {
                    mergeTaskNode.UnspecifiedColumnDefaultUsageType = MergeColumnUsage.Unspecified;
                }
                else if (fileSystemTaskNode != null)
                {
                    fileSystemTaskNode.Operation = FileSystemTaskOperation.CopyFileNoOverwrite;
                }
                else if (ftpTaskNode != null)
                {
                    ftpTaskNode.Operation = FtpTaskOperation.None;
                }
                else if (xmlTaskNode != null)
                {
                    xmlTaskNode.OperationType = XmlTaskOperationType.Unknown;
                }
                else if (transferLoginsTaskNode != null)
                {
                    transferLoginsTaskNode.LoginsToTransfer = TransferLoginsTaskLoginsToTransfer.AllLogins;
                }
                else if (backupDatabaseTaskNode != null)
                {
                    backupDatabaseTaskNode.BackupAction = BackupDatabaseTaskBackupAction.Database;
                    backupDatabaseTaskNode.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.AllDatabases;
                }
                else if (checkDatabaseIntegrityTaskNode != null)
                {
                    checkDatabaseIntegrityTaskNode.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.AllDatabases;
                }
                else if (reorganizeIndexTaskNode != null)
                {
                    reorganizeIndexTaskNode.ObjectSelectionMode = MaintenancePlanObjectSelectionMode.All;
                    reorganizeIndexTaskNode.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.AllDatabases;
                }
                else if (rebuildIndexTaskNode != null)
                {
                    rebuildIndexTaskNode.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.AllDatabases;
                    rebuildIndexTaskNode.ObjectSelectionMode = MaintenancePlanObjectSelectionMode.All;
                }
                else if (updateStatisticsTaskNode != null)
                {
                    updateStatisticsTaskNode.ObjectSelectionMode = MaintenancePlanObjectSelectionMode.All;
                    updateStatisticsTaskNode.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.AllDatabases;
                }
                else if (shrinkDatabaseTaskNode != null)
                {
                    shrinkDatabaseTaskNode.DatabaseSelectionMode = MaintenancePlanDatabaseSelectionMode.AllDatabases;
                }
                else if (mergeJoinNode != null)
                {
                    mergeJoinNode.JoinType = MergeJoinTransformJoinType.Inner;
                }
                else if (scriptTaskNode != null)
                {
                    // Script tasks get the prefix ST_ and script components get SC_, each followed
                    // by a GUID in N format (32 hex digits, no hyphens). This gives every newly
                    // dropped script a distinct project name.
                    scriptTaskNode.ProjectCoreName = "ST_" + Guid.NewGuid().ToString("N");
                }
                else if (sourceScriptNode != null)
                {
                    sourceScriptNode.ProjectCoreName = "SC_" + Guid.NewGuid().ToString("N");
                }
                else if (transformationScriptNode != null)
                {
                    transformationScriptNode.ProjectCoreName = "SC_" + Guid.NewGuid().ToString("N");
                }
                else if (destinationScriptNode != null)
                {
                    destinationScriptNode.ProjectCoreName = "SC_" + Guid.NewGuid().ToString("N");
                }

            }
        }

        private bool CanDropItemOfType(Type draggedItemType)
        {
            // Only a DataflowGraph can accept drops; any other Graph<T> refuses every type.
            DataflowGraph dataflowGraph = Graph as DataflowGraph;
            return dataflowGraph != null && dataflowGraph.CanDropItemOfType(draggedItemType);
        }

        private bool CanDrop(GraphNodeViewModel<T> graphNodeViewModel)
        {
            if (graphNodeViewModel != null)
            {
                IFrameworkItem frameworkItem = graphNodeViewModel.FrameworkItem;
                if (frameworkItem != null)
                {
                    // Three conditions must hold: the item's type is allowed here, the node does
                    // not already sit in this graph, and this graph is neither the node's own
                    // nested graph nor any graph below it. The last condition stops a container
                    // from being dropped inside itself.
                    return CanDropItemOfType(frameworkItem.GetType())
                           && graphNodeViewModel.ParentGraph != this
                           && (graphNodeViewModel.NestedGraph == null || !graphNodeViewModel.NestedGraph.GetAllDescendantsAndSelf().Contains(this));
                }
            }

            return false;
        }

        /// <summary>
        /// Called when a graph node view model is dragged onto this graph.
        /// </summary>
        /// <param name="graphNodeViewModel">The graph node view model.</param>
        /// <param name="performDrop">if set to <c>true</c> [perform drop].</param>
        /// <returns></returns>
        public DragDropEffects OnDragDropGraphNodeViewModel(GraphNodeViewModel<T> graphNodeViewModel, bool performDrop)
        {
            // The queue is cleared on every call, including checks with performDrop false, so
            // bounds left from an earlier drop never reach CreateNodeViewModel.
            DroppedGraphNodeBounds.Clear();

            if (CanDrop(graphNodeViewModel))
            {
                if (performDrop)
                {
                    // Bounds are queued before Reparent so that view models rebuilt for the moved
                    // node and its descendants can take them back from the queue.
                    PopulateDroppedViewModels(graphNodeViewModel);
                    graphNodeViewModel.Reparent(Graph);
                }

                // Reported whether or not the drop is actually performed.
                return DragDropEffects.Move;
            }

            return DragDropEffects.None;
        }

        private static void PopulateDroppedViewModels(GraphNodeViewModel<T> graphNodeViewModel)
        {
            // The moved node is set to the drop point first, so the first Rect queued below
            // carries the new location.
            graphNodeViewModel.Left = _droppedNodeLocation.X;
            graphNodeViewModel.Top = _droppedNodeLocation.Y;

            // CreateNodeViewModel dequeues one Rect for each view model it builds while no new
            // node is being created. The order of this queue therefore decides which rebuilt view
            // model gets which bounds.
            foreach (GraphNodeViewModel<T> droppedNode in graphNodeViewModel.GetAllDescendantsAndSelf())
            {
                DroppedGraphNodeBounds.Enqueue(droppedNode.Bounds);
            }
        }

        [Browsable(false)]
        public ICommand AutoLayout { get; private set; }

        /// <summary>
        /// Collects this graph and every nested graph breadth first: this graph, then the nested
        /// graphs of its nodes, then theirs, and so on down the tree.
        /// </summary>
        private void OnAutoLayout()
        {
            List<GraphViewModel<T>> containers = new List<GraphViewModel<T>> {this};

            Queue<GraphViewModel<T>> queue = new Queue<GraphViewModel<T>>();
            foreach (GraphNodeViewModel<T> child in Nodes)
            {
                if (child.NestedGraph != null)
                {
                    queue.Enqueue(child.NestedGraph);
                }
            }

            while (queue.Count > 0)
            {
                GraphViewModel<T> graph = queue.Dequeue();
                containers.Add(graph);

                if (graph.Nodes != null)
                {
                    foreach (GraphNodeViewModel<T> child in graph.Nodes)
                    {

                        if (child.NestedGraph != null)
                        {
                            queue.Enqueue(child.NestedGraph);
                        }
                    }
                }
            }

            // Reversed so that graphs found later, which lie deeper, come first. Each nested graph
            // is laid out and its container node resized before the graph holding that container
            // is laid out, so the outer layout sees the final container sizes.
            containers.Reverse();

            foreach (GraphViewModel<T> container in containers)
            {
                // Layout positions the nodes of this container; the resize then fits this
                // container's node around them.
                container.ApplyCalculatedLayout();
                container.ResizeToInnerNodesBounds();

                // Clears the overlap warning of the nodes just laid out.
                foreach (GraphNodeViewModel<T> node in container.Nodes)
                {
                    node.IsObscuringOrImpersonating = false;
                }
            }
        }

        private void ApplyCalculatedLayout()
        {
            // Arrange Nodes using MSAGL Library
            // The post layout nodes need to map back to view model nodes and their corresponding graph nodes so
            // it is necessary to maintain these relationships during the conversion to Geometry Graph nodes
            Dictionary<GraphNode<T>, Node> graphNodeToGeometryNodeMap = new Dictionary<GraphNode<T>, Node>();
            Dictionary<Node, GraphNode<T>> geometryNodeToGraphNodeMap = new Dictionary<Node, GraphNode<T>>();

            GeometryGraph msaglGeometryGraph = new GeometryGraph();

            // Counter used only for the dummy node's name; at most one dummy node is added per
            // layout.
            int x = 0;
            // HACK: Transformation Nodes have no children so MSAGL places them at the same origin (0, 0) and only their sizes are kept track
            // so this work around adds a dummy node
            GraphNodeViewModel<T> firstNodeViewModel = Nodes.FirstOrDefault();
            if (firstNodeViewModel != null && firstNodeViewModel.Item is AstTransformationNode)
            {
                msaglGeometryGraph.AddNode(new Node("__IXVATRO_DUMMY_NODE" + x++, new Ellipse(0, 0, new Microsoft.Msagl.Point())));
            }

            // Breadth-first walk that starts only from root nodes. A node that cannot be reached
            // from any root is never given to MSAGL and keeps its old position.
            Queue<GraphNodeViewModel<T>> nodeViewModelQueue = new Queue<GraphNodeViewModel<T>>(Nodes.Where(node => node.IsRootNode));

            HashSet<GraphNodeViewModel<T>> visitedNodeViewModels = new HashSet<GraphNodeViewModel<T>>();
            List<GraphEdgeViewModel<T>> orderedEdges = new List<GraphEdgeViewModel<T>>();

            while (nodeViewModelQueue.Count > 0)
            {
                GraphNodeViewModel<T> nodeViewModel = nodeViewModelQueue.Dequeue();
                // The node is sized before its width and height are read for the MSAGL node.
                nodeViewModel.ResizeNode(LayoutConstants);

                // The item's text plus a fresh GUID keeps MSAGL node ids distinct even when two
                // items print the same text.
                string uniqueName = string.Format(CultureInfo.CurrentCulture, "{0}{1}", nodeViewModel.Item, Guid.NewGuid());
                // Extra height leaves room for the edges leaving the busier side of the node.
                // Example: 3 left-facing and 1 right-facing source anchors give an overflow of 3,
                // so the extra is 2 × AutoLayoutEstimatedEdgeHeight, which is 40 for an edge
                // height of 20. That 40 is kept unless SourceAnchorHeight is larger. With 0 or 1
                // anchors the extra is just SourceAnchorHeight.
                var sourceAnchorOverflow = Math.Max(nodeViewModel.LeftFacingSourceAnchorCount, nodeViewModel.RightFacingSourceAnchorCount);
                var estimatedExtraHeightFromSourceAnchorCount = Math.Max(0, sourceAnchorOverflow - 1) * LayoutConstants.AutoLayoutEstimatedEdgeHeight;
                estimatedExtraHeightFromSourceAnchorCount = Math.Max(LayoutConstants.SourceAnchorHeight, estimatedExtraHeightFromSourceAnchorCount);
                var modifiedHeight = nodeViewModel.Height + estimatedExtraHeightFromSourceAnchorCount;
                // Ellipse takes half axes, so the MSAGL node gets the view model's full width and
                // the padded height.
                Node msaglGeometryNode = new Node(uniqueName, new Ellipse(nodeViewModel.Width / 2.0, modifiedHeight / 2.0, new Microsoft.Msagl.Point()));
                msaglGeometryGraph.AddNode(msaglGeometryNode);
                graphNodeToGeometryNodeMap[nodeViewModel.GraphNode] = msaglGeometryNode;
                geometryNodeToGraphNodeMap[msaglGeometryNode] = nodeViewModel.GraphNode;

                visitedNodeViewModels.Add(nodeViewModel);

                foreach (GraphEdge<T> edge in nodeViewModel.GraphNode.OutgoingEdges)
                {
                    // First throws if the sink has no view model in this graph, so every edge
                    // leaving a node here must end at a node in Nodes.
                    GraphNodeViewModel<T> outgoingChild = Nodes.First(item => item.GraphNode == edge.Sink);
                    // A node is marked visited when it is queued, so a node reached by several
                    // edges is queued only once.
                    if (!visitedNodeViewModels.Contains(outgoingChild))
                    {
                        nodeViewModelQueue.Enqueue(outgoingChild);
                        visitedNodeViewModels.Add(outgoingChild);
                    }

                    // Every outgoing edge is kept, even when its sink was already visited, so
                    // joins and cycles still reach MSAGL. Edges are added in discovery order.
                    orderedEdges.Add(Edges.First(item => item.Edge == edge));
                }
            }

            foreach (GraphEdgeViewModel<T> edge in orderedEdges)
            {
                // Every edge gets weight 1, so MSAGL treats all edges alike.
                msaglGeometryGraph.AddEdge(new Edge(graphNodeToGeometryNodeMap[edge.Source], graphNodeToGeometryNodeMap[edge.Sink]){Weight = 1});
            }

            // Sugiyama is a layered layout: nodes are placed in layers, with edges running from
            // one layer to the next.
            msaglGeometryGraph.LayoutAlgorithmSettings = new SugiyamaLayoutSettings();
            msaglGeometryGraph.CalculateLayout();

            // Removes the dummy node, which has no entry in the reverse map, so that only real
            // nodes remain for positioning.
            var nodesToRemove = msaglGeometryGraph.NodeMap.Values.Where(node => !geometryNodeToGraphNodeMap.ContainsKey(node)).ToList();
            foreach (var geometryNode in nodesToRemove)
            {
                msaglGeometryGraph.RemoveNode(geometryNode);
            }

            // Shifts the layout so the bounding box's left edge sits at x 0 and its bottom at y 0.
            msaglGeometryGraph.Translate(new Microsoft.Msagl.Point(-msaglGeometryGraph.BoundingBox.Left, -msaglGeometryGraph.BoundingBox.Bottom));
            foreach (Node geometryNode in msaglGeometryGraph.NodeMap.Values)
            {
                if (geometryNodeToGraphNodeMap.ContainsKey(geometryNode))
                {
                    Rectangle geometryBounds = geometryNode.BoundingBox;

                    var graphNode = geometryNodeToGraphNodeMap[geometryNode];
                    GraphNodeViewModel<T> graphNodeViewModel = Nodes.FirstOrDefault(item => item.GraphNode == graphNode);

                    if (graphNodeViewModel != null)
                    {
                        // MSAGL's y axis points up and WPF's points down, so Top is measured
                        // downward from the box top. Example: a box top of 200 and a node top of
                        // 150 give Top 50.
                        graphNodeViewModel.Top = msaglGeometryGraph.BoundingBox.Top - geometryBounds.Top;
                        graphNodeViewModel.Left = geometryBounds.Left;
                    }
                }
            }

            // Anchors depend on node positions, so they are recomputed only after every node has
            // moved.
            foreach (var node in Nodes)
            {
                node.RecalculateAnchors();
            }

            // Listeners receive the layout's extent after the translation.
            var boxRect = new Rect(msaglGeometryGraph.BoundingBox.Left, msaglGeometryGraph.BoundingBox.Top, msaglGeometryGraph.BoundingBox.Width, msaglGeometryGraph.BoundingBox.Height);
            OnAutoLayoutExecuted(new GraphViewModelAutoLayoutExecutedEventArgs(boxRect));
        }

        private void ResizeToInnerNodesBounds()
        {
            // new Rect() sits at (0,0) with zero size, not Rect.Empty, so the union always
            // includes the origin. Example: nodes at (10,10,50,20) and (100,40,50,20) give
            // (0,0,150,60), so the size is measured from the graph's origin.
            var innerNodesBounds = new Rect();
            foreach (GraphNodeViewModel<T> graphNode in Nodes)
            {
                innerNodesBounds.Union(graphNode.Bounds);
            }

            // Only a nested graph has a node view model as TreeParent; the root graph has no
            // container node to resize.
            GraphNodeViewModel<T> containerViewModel = TreeParent as GraphNodeViewModel<T>;
            if (containerViewModel != null)
            {
                if(Nodes.Count == 0)
                {
                    containerViewModel.Height = LayoutConstants.MinimumContainerHeight;
                    containerViewModel.Width = LayoutConstants.MinimumContainerWidth;
                }
                else
                {
                    // Example: an inner height of 60, a header of 30 and padding of 10 give 100,
                    // raised to MinimumContainerHeight if that is larger. The width follows the
                    // same rule with its own padding.
                    containerViewModel.Height =
                    Math.Max(LayoutConstants.MinimumContainerHeight, innerNodesBounds.Height + LayoutConstants.AutoLayoutApproximateHeaderHeight + LayoutConstants.ExpandedListBoxItemBoundsHeightPadding);

                    containerViewModel.Width =
                    Math.Max(LayoutConstants.MinimumContainerWidth, innerNodesBounds.Width + LayoutConstants.AutoLayoutContainerWidthPadding);
                }                   
            }
        }

        /// <summary>
        /// Occurs when [automatic layout executed].
        /// </summary>
        public event EventHandler<GraphViewModelAutoLayoutExecutedEventArgs> AutoLayoutExecuted;

        /// <summary>
        /// Called when [automatic layout executed].
        /// </summary>
        /// <param name="e">The <see cref="GraphViewModelAutoLayoutExecutedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnAutoLayoutExecuted(GraphViewModelAutoLayoutExecutedEventArgs e)
        {
            if (AutoLayoutExecuted != null)
            {
                AutoLayoutExecuted(this, e);
            }
        }

        #region Methods: Private

        /// <summary>
        /// Places a new node view model using the static drop state. During AddNodeOfType it goes
        /// at the drop point. Otherwise, if a move queued bounds, the next Rect supplies both
        /// position and size. With neither, the view model keeps whatever its constructor set.
        /// </summary>
        private static GraphNodeViewModel<T> CreateNodeViewModel(GraphNode<T> graphNode, ViewModelBase parent)
        {
            var nextDroppedGraphNodeBound = new Rect?();
            // The queue is left alone during node creation, so bounds queued by a move are not
            // used up by a newly created node.
            if (!_isCreatingNewNode && DroppedGraphNodeBounds.Count > 0)
            {
                nextDroppedGraphNodeBound = DroppedGraphNodeBounds.Dequeue();
            }

            var vm = new GraphNodeViewModel<T>(graphNode, parent);
            if (_isCreatingNewNode)
            {
                vm.Left = _droppedNodeLocation.X;
                vm.Top = _droppedNodeLocation.Y;
            }
            else if (nextDroppedGraphNodeBound.HasValue)
            {
                Rect topLevelBound = nextDroppedGraphNodeBound.Value;
                vm.Left = topLevelBound.Left;
                vm.Top = topLevelBound.Top;
                vm.Width = topLevelBound.Width;
                vm.Height = topLevelBound.Height;
            }


            return vm;
        }

        /// <summary>
        /// Static queue shared by all GraphViewModel&lt;T&gt; of one T. PopulateDroppedViewModels
        /// fills it, and CreateNodeViewModel drains it one entry per view model.
        /// </summary>
        static readonly Queue<Rect> DroppedGraphNodeBounds = new Queue<Rect>();

        #endregion // Methods: Private

        /// <summary>
        /// Deletes the view model and associated resources.
        /// </summary>
        /// <param name="confirm">if set to <c>true</c> [confirm].</param>
        public override void Delete(bool confirm)
        {
            // Base deletion runs first; the model nodes are then removed one at a time.
            base.Delete(confirm);

            // Removing from the last index down keeps ElementAt valid as the collection shrinks.
            // Each removal reaches Nodes_CollectionChanged, which deletes the matching view model
            // and any nested graph.
            for (int i = Graph.Nodes.Count - 1; i >= 0; i--)
            {
                Graph.RemoveNode(Graph.Nodes.ElementAt(i));
            }

            DataflowGraph dataflowGraph = Graph as DataflowGraph;
            if (dataflowGraph != null)
            {
                dataflowGraph.Dispose();
            }

            // After this, Graph is null, so members that read Graph must not be used on a deleted
            // view model.
            Graph = null;
        }

        /// <summary>
        /// Gets the graph node view model.
        /// </summary>
        /// <param name="graphNode">The graph node.</param>
        /// <returns></returns>
        public GraphNodeViewModel<T> GetGraphNodeViewModel(GraphNode<T> graphNode)
        {
            // Searches only this graph's own nodes; the IFrameworkItem overload also searches
            // nested graphs.
            return Nodes.FirstOrDefault(item => item.GraphNode == graphNode);
        }

        /// <summary>
        /// Gets the graph node view model.
        /// </summary>
        /// <param name="frameworkItem">The framework item.</param>
        /// <returns></returns>
        public GraphNodeViewModel<T> GetGraphNodeViewModel(IFrameworkItem frameworkItem)
        {
            // Depth first: each node is checked before its nested graph is searched, and the first
            // match is returned.
            foreach (GraphNodeViewModel<T> graphNodeViewModel in Nodes)
            {
                if (graphNodeViewModel.FrameworkItem == frameworkItem)
                {
                    return graphNodeViewModel;
                }

                if (graphNodeViewModel.NestedGraph != null)
                {
                    GraphNodeViewModel<T> result = graphNodeViewModel.NestedGraph.GetGraphNodeViewModel(frameworkItem);
                    if (result != null)
                    {
                        return result;
                    }                    
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the graphs to root.
        /// </summary>
        /// <returns></returns>
        public List<GraphViewModel<T>> GetGraphsToRoot()
        {
            // The list runs from this graph up to the root, so its last entry is the root graph;
            // RootGraph and LayoutConstants rebuild this list on every access.
            List<GraphViewModel<T>> result = new List<GraphViewModel<T>> {this};

            GraphNodeViewModel<T> node = TreeParent as GraphNodeViewModel<T>;

            // Each step goes from a container node to the graph holding it, then to that graph's
            // container node.
            while (node != null)
            {
                GraphViewModel<T> graph = node.TreeParent as GraphViewModel<T>;
                if (graph != null)
                {
                    result.Add(graph);
                    node = graph.TreeParent as GraphNodeViewModel<T>;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all descendants and self.
        /// </summary>
        /// <returns></returns>
        public List<GraphViewModel<T>> GetAllDescendantsAndSelf()
        {
            // Pre-order: this graph comes first, then each nested graph's subtree in node order.
            // CanDrop uses this list to stop a container from being dropped into itself.
            List<GraphViewModel<T>> result = new List<GraphViewModel<T>>();
            result.Add(this);

            foreach (GraphNodeViewModel<T> node in Nodes)
            {
                if (node.NestedGraph != null)
                {
                    result.AddRange(node.NestedGraph.GetAllDescendantsAndSelf());
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the descendent graph node with nested graph of.
        /// </summary>
        /// <param name="graphViewModel">The graph view model.</param>
        /// <returns></returns>
        public GraphNodeViewModel<T> GetDescendentGraphNodeWithNestedGraphOf(GraphViewModel<T> graphViewModel)
        {
            // Depth-first search for the container node whose nested graph is the given graph;
            // returns null when that graph is not below this one.
            foreach (GraphNodeViewModel<T> graphNode in Nodes)
            {
                if (graphNode.NestedGraph == graphViewModel)
                {
                    return graphNode;
                }

                if (graphNode.NestedGraph != null)
                {
                    GraphNodeViewModel<T> result = graphNode.NestedGraph.GetDescendentGraphNodeWithNestedGraphOf(graphViewModel);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the bounding box.
        /// </summary>
        /// <value>
        /// The bounding box.
        /// </value>
        public Rect BoundingBox
        {
            get
            {
                // Same origin rule as ResizeToInnerNodesBounds: the default Rect includes (0,0),
                // so an empty graph gives a zero-size box at the origin.
                var box = new Rect();
                foreach (GraphNodeViewModel<T> node in Nodes)
                {
                    box.Union(new Rect(node.Left, node.Top, node.Width, node.Height));
                }

                return box;
            }
        }

        #region Properties: Public

        /// <summary>
        /// Gets or sets the root layout constants.
        /// </summary>
        /// <value>
        /// The root layout constants.
        /// </value>
        public LayoutConstants RootLayoutConstants { get; set; }
       
        /// <summary>
        /// Gets the layout constants.
        /// </summary>
        /// <value>
        /// The layout constants.
        /// </value>
        public LayoutConstants LayoutConstants => RootGraph.RootLayoutConstants;

        /// <summary>
        /// Gets the graph.
        /// </summary>
        /// <value>
        /// The graph.
        /// </value>
        public Graph<T> Graph { get; private set; }

        /// <summary>
        /// Gets the root graph.
        /// </summary>
        /// <value>
        /// The root graph.
        /// </value>
        public GraphViewModel<T> RootGraph => GetGraphsToRoot().Last();

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>
        /// The nodes.
        /// </value>
        public ObservableCollection<GraphNodeViewModel<T>> Nodes { get; private set; }

        /// <summary>
        /// Gets the edges.
        /// </summary>
        /// <value>
        /// The edges.
        /// </value>
        public ObservableCollection<GraphEdgeViewModel<T>> Edges { get; private set; }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public ObservableCollection<GraphItemViewModel> Items { get; private set; }

        /// <summary>
        /// Gets the containers.
        /// </summary>
        /// <value>
        /// The containers.
        /// </value>
        public ObservableCollection<GraphViewModel<T>> Containers { get; private set; }

        /// <summary>
        /// The zoomed graph view model
        /// </summary>
        GraphViewModel<T> _zoomedGraphViewModel;
        /// <summary>
        /// Gets or sets the zoomed graph view model.
        /// </summary>
        /// <value>
        /// The zoomed graph view model.
        /// </value>
        public GraphViewModel<T> ZoomedGraphViewModel
        {
            get
            {
                return _zoomedGraphViewModel;
            }

            set
            {
                // Notifies only on a real change.
                if (_zoomedGraphViewModel != value)
                {
                    _zoomedGraphViewModel = value;
                    OnPropertyChanged("ZoomedGraphViewModel");
                }
            }
        }

        #endregion // Properties: Public

        #region Event Handlers: Collections

        /// <summary>
        /// Mirrors model node additions and removals into Nodes, Items and Containers; other
        /// collection actions are not handled.
        /// </summary>
        void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (object item in e.NewItems)
                    {
                        GraphNode<T> graphNode = item as GraphNode<T>;
                        if (graphNode != null)
                        {
                            // Goes through CreateNodeViewModel so that drop placement applies to
                            // nodes added to the model.
                            GraphNodeViewModel<T> newChild = CreateNodeViewModel(graphNode, this);

                            Nodes.Add(newChild);
                            Items.Add(newChild);

                            if (newChild.IsContainer)
                            {
                                Containers.Add(newChild.NestedGraph);
                            }
                        }
                    }

                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (object item in e.OldItems)
                    {
                        GraphNode<T> graphNode = item as GraphNode<T>;
                        if (graphNode != null)
                        {
                            GraphNodeViewModel<T> node = Nodes.FirstOrDefault(nodeViewModel => nodeViewModel.GraphNode == graphNode);

                            if (node != null)
                            {
                                // Deleting runs while the view model is still in the collections.
                                node.Deleting();

                                Nodes.Remove(node);
                                Items.Remove(node);

                                if (node.IsContainer)
                                {
                                    // A removed container also deletes its nested graph view
                                    // model, which removes that graph's own nodes in turn.
                                    node.NestedGraph.Delete();
                                    Containers.Remove(node.NestedGraph);
                                }

                                // Clears node's references to all its edges
                                node.GraphNode.EdgeSinkAnchors.Clear();
                                node.GraphNode.EdgeSourceAnchors.Clear();
                            }
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors edges the same way, matching edge view models by their Edge reference.
        /// </summary>
        void Edges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (object item in e.NewItems)
                    {
                        GraphEdge<T> graphEdge = item as GraphEdge<T>;
                        if (graphEdge != null)
                        {
                            GraphEdgeViewModel<T> newChild = new GraphEdgeViewModel<T>(graphEdge, this);

                            Edges.Add(newChild);
                            Items.Add(newChild);
                        }
                    }

                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (object item in e.OldItems)
                    {
                        GraphEdge<T> graphEdge = item as GraphEdge<T>;
                        if (graphEdge != null)
                        {
                            GraphEdgeViewModel<T> edge = Edges.FirstOrDefault(edgeViewModel => edgeViewModel.Edge == graphEdge);

                            if (edge != null)
                            {
                                edge.Deleting();
                                Edges.Remove(edge);
                                Items.Remove(edge);
                            }
                        }
                    }

                    break;
                }
            }
        }

        #endregion
    }
}
