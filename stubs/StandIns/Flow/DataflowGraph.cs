// Stand-in for the host's dataflow graph (Ixvatro.Flow.FlowFramework.Dataflow), which is not here.
// The content of a flow lives in its container item; a graph is a view of it, rebuilt from it, that
// keeps the container's children and connections in step with the nodes and edges it adds.
using System;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    /// <summary>
    /// The flow inside one container. A child that is itself a container is shown by a node whose
    /// Item is a nested DataflowGraph of it.
    /// </summary>
    public class DataflowGraph : Graph<IDataflowItem>, IDataflowItem, IDisposable
    {
        public DataflowGraph(AstContainerTaskBaseNode container)
        {
            Container = container;

            foreach (IDataflowItem item in container.Items)
            {
                base.AddNode(ToNodeItem(item));
            }

            foreach (AstConnection connection in container.Connections)
            {
                base.AddEdge(FindNodeItem(connection.Source), FindNodeItem(connection.Sink), null, null, null, 0);
            }
        }

        public AstContainerTaskBaseNode Container { get; private set; }

        /// <summary>
        /// Whether a new item of the type can be made here: a concrete item type with a public
        /// constructor taking its parent item.
        /// </summary>
        public bool CanDropItemOfType(Type type)
        {
            return typeof(IDataflowItem).IsAssignableFrom(type) && !type.IsAbstract
                && type.GetConstructor(new[] { typeof(IFrameworkItem) }) != null;
        }

        /// <summary>
        /// Makes the item a child of Container and shows it. An item held by another container is
        /// moved, and its connections there are dropped.
        /// </summary>
        public override void AddNode(IDataflowItem item)
        {
            if (!Container.Items.Contains(item))
            {
                AstNode child = (AstNode)item;
                AstContainerTaskBaseNode oldContainer = child.ParentItem as AstContainerTaskBaseNode;
                if (oldContainer != null)
                {
                    oldContainer.Items.Remove(item);
                    oldContainer.Connections.RemoveAll(connection => connection.Source == item || connection.Sink == item);
                }

                child.ParentItem = Container;
                Container.Items.Add(item);
            }

            base.AddNode(ToNodeItem(item));
        }

        public override GraphEdge<IDataflowItem> AddEdge(IDataflowItem source, IDataflowItem sink, string label, object sourceData, object sinkData, int hintSinkIndex)
        {
            GraphEdge<IDataflowItem> edge = base.AddEdge(source, sink, label, sourceData, sinkData, hintSinkIndex);
            if (edge != null)
            {
                Container.Connections.Add(new AstConnection(ContentOf(source), ContentOf(sink)));
            }

            return edge;
        }

        public override void RemoveEdge(GraphEdge<IDataflowItem> edge)
        {
            RemoveConnection(edge);
            base.RemoveEdge(edge);
        }

        public override void RelocateEdge(GraphEdge<IDataflowItem> oldEdge, GraphNode<IDataflowItem> newSource, GraphNode<IDataflowItem> newSink, string label, object newSourceData, object newSinkData)
        {
            RemoveConnection(oldEdge);
            base.RelocateEdge(oldEdge, newSource, newSink, label, newSourceData, newSinkData);
        }

        /// <summary>
        /// Lets go of the view; the content stays in Container.
        /// </summary>
        public void Dispose()
        {
            Edges.Clear();
            Nodes.Clear();
        }

        protected override int GetFixedSinkAnchorCount(IDataflowItem item)
        {
            // A merge join takes exactly two inputs, any other single-input transformation one.
            return item is AstMergeJoinNode ? 2 : item is AstSingleInTransformationNode ? 1 : 0;
        }

        private static IDataflowItem ToNodeItem(IDataflowItem item)
        {
            AstContainerTaskBaseNode container = item as AstContainerTaskBaseNode;
            return container != null ? new DataflowGraph(container) : item;
        }

        private static IDataflowItem ContentOf(IDataflowItem nodeItem)
        {
            DataflowGraph graph = nodeItem as DataflowGraph;
            return graph != null ? graph.Container : nodeItem;
        }

        private IDataflowItem FindNodeItem(IDataflowItem content)
        {
            return Nodes.Select(node => node.Item).FirstOrDefault(item => ContentOf(item) == content);
        }

        private void RemoveConnection(GraphEdge<IDataflowItem> edge)
        {
            Container.Connections.Remove(Container.Connections.FirstOrDefault(
                connection => connection.Source == ContentOf(edge.Source.Item) && connection.Sink == ContentOf(edge.Sink.Item)));
        }
    }
}
