// Stand-in for the host's graph utility (Ixvatro.Utility.Graph), which is not here. Each edge runs
// from a source anchor of its source node to a sink anchor of its sink node, and an anchor joins
// at most one edge.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// A graph of items. Every node keeps one free source anchor and one free sink anchor, so an
    /// edge can always be drawn from it and onto it, unless its item takes a fixed number of sink
    /// anchors (GetFixedSinkAnchorCount).
    /// </summary>
    public class Graph<T> where T : class
    {
        public Graph()
        {
            Nodes = new ObservableCollection<GraphNode<T>>();
            Edges = new ObservableCollection<GraphEdge<T>>();
        }

        public ObservableCollection<GraphNode<T>> Nodes { get; private set; }

        public ObservableCollection<GraphEdge<T>> Edges { get; private set; }

        public GraphNode<T> FindNode(T item)
        {
            return Nodes.FirstOrDefault(node => node.Item == item);
        }

        public virtual void AddNode(T item)
        {
            GraphNode<T> node = new GraphNode<T>(item, this);
            UpdateFreeAnchors(node);
            Nodes.Add(node);
        }

        /// <summary>
        /// Takes the node off the graph, its edges first.
        /// </summary>
        public virtual void RemoveNode(GraphNode<T> node)
        {
            foreach (GraphEdge<T> edge in Edges.Where(edge => edge.Source == node || edge.Sink == node).ToList())
            {
                DropEdge(edge);
            }

            Nodes.Remove(node);
        }

        /// <summary>
        /// Joins the source node's anchor whose Item is sourceData to the sink node's anchor whose
        /// Item is sinkData. Where that anchor is missing or joined already, the sink anchor at
        /// hintSinkIndex or else the first free anchor is taken. Returns null when a node has no
        /// free anchor left.
        /// </summary>
        public virtual GraphEdge<T> AddEdge(T source, T sink, string label, object sourceData, object sinkData, int hintSinkIndex)
        {
            GraphNode<T> sourceNode = FindNode(source);
            GraphNode<T> sinkNode = FindNode(sink);
            GraphEdgeSourceAnchor sourceAnchor = FindFreeAnchor(sourceNode.EdgeSourceAnchors, sourceData, 0);
            GraphEdgeSinkAnchor sinkAnchor = FindFreeAnchor(sinkNode.EdgeSinkAnchors, sinkData, hintSinkIndex);

            if (sourceAnchor == null || sinkAnchor == null)
            {
                return null;
            }

            GraphEdge<T> edge = new GraphEdge<T>(sourceNode, sinkNode, label, sourceAnchor, sinkAnchor);
            sourceAnchor.IsJoined = true;
            sinkAnchor.IsJoined = true;

            // The free anchors that the nodes now need come before the edge, since a view of the
            // edge looks its anchors up as the edge arrives.
            UpdateFreeAnchors(sourceNode);
            UpdateFreeAnchors(sinkNode);
            Edges.Add(edge);

            return edge;
        }

        public virtual void RemoveEdge(GraphEdge<T> edge)
        {
            DropEdge(edge);
        }

        /// <summary>
        /// Replaces the edge with one between the new nodes and anchors. The old edge's anchors are
        /// freed first, so the new edge may take them; where it can't be added, the old edge stays.
        /// </summary>
        public virtual void RelocateEdge(GraphEdge<T> oldEdge, GraphNode<T> newSource, GraphNode<T> newSink, string label, object newSourceData, object newSinkData)
        {
            DetachEdge(oldEdge);

            if (AddEdge(newSource.Item, newSink.Item, label, newSourceData, newSinkData, 0) == null)
            {
                AddEdge(oldEdge.Source.Item, oldEdge.Sink.Item, oldEdge.Label, oldEdge.SourceData, oldEdge.SinkData, 0);
            }

            UpdateFreeAnchors(oldEdge.Source);
            UpdateFreeAnchors(oldEdge.Sink);
        }

        /// <summary>
        /// The number of sink anchors that a node of the item always has, or 0 for one free sink
        /// anchor beside the joined ones.
        /// </summary>
        protected virtual int GetFixedSinkAnchorCount(T item)
        {
            return 0;
        }

        private void DropEdge(GraphEdge<T> edge)
        {
            DetachEdge(edge);
            UpdateFreeAnchors(edge.Source);
            UpdateFreeAnchors(edge.Sink);
        }

        private void DetachEdge(GraphEdge<T> edge)
        {
            Edges.Remove(edge);
            edge.SourceAnchor.IsJoined = false;
            edge.SinkAnchor.IsJoined = false;
        }

        private void UpdateFreeAnchors(GraphNode<T> node)
        {
            UpdateFreeAnchors(node.EdgeSourceAnchors, 0);
            UpdateFreeAnchors(node.EdgeSinkAnchors, GetFixedSinkAnchorCount(node.Item));
        }

        private static void UpdateFreeAnchors<TAnchor>(ObservableCollection<TAnchor> anchors, int fixedCount) where TAnchor : GraphEdgeAnchor, new()
        {
            if (fixedCount > 0)
            {
                while (anchors.Count < fixedCount)
                {
                    anchors.Add(new TAnchor());
                }

                return;
            }

            List<TAnchor> freeAnchors = anchors.Where(anchor => !anchor.IsJoined).ToList();
            if (freeAnchors.Count == 0)
            {
                anchors.Add(new TAnchor());
            }

            // The last free anchor stays; the others are surplus.
            foreach (TAnchor surplusAnchor in freeAnchors.Take(freeAnchors.Count - 1))
            {
                anchors.Remove(surplusAnchor);
            }
        }

        private static TAnchor FindFreeAnchor<TAnchor>(IList<TAnchor> anchors, object data, int hintIndex) where TAnchor : GraphEdgeAnchor
        {
            TAnchor namedAnchor = anchors.FirstOrDefault(anchor => anchor.Item == data);
            TAnchor hintedAnchor = hintIndex < anchors.Count ? anchors[hintIndex] : null;

            return new[] { namedAnchor, hintedAnchor }.Concat(anchors).FirstOrDefault(anchor => anchor != null && !anchor.IsJoined);
        }
    }

    /// <summary>
    /// A node of a graph, showing one item.
    /// </summary>
    public class GraphNode<T> where T : class
    {
        internal GraphNode(T item, Graph<T> graph)
        {
            Item = item;
            Graph = graph;
            EdgeSourceAnchors = new ObservableCollection<GraphEdgeSourceAnchor>();
            EdgeSinkAnchors = new ObservableCollection<GraphEdgeSinkAnchor>();

            // Adding or removing an anchor moves the ones beside it.
            EdgeSourceAnchors.CollectionChanged += (sender, e) => GraphEdgeAnchor.RaiseIndexChanged(EdgeSourceAnchors);
            EdgeSinkAnchors.CollectionChanged += (sender, e) => GraphEdgeAnchor.RaiseIndexChanged(EdgeSinkAnchors);
        }

        public T Item { get; private set; }

        public Graph<T> Graph { get; private set; }

        public ObservableCollection<GraphEdgeSourceAnchor> EdgeSourceAnchors { get; private set; }

        public ObservableCollection<GraphEdgeSinkAnchor> EdgeSinkAnchors { get; private set; }

        public IEnumerable<GraphEdge<T>> OutgoingEdges
        {
            get { return Graph.Edges.Where(edge => edge.Source == this); }
        }
    }

    /// <summary>
    /// An edge from a source anchor of one node to a sink anchor of another.
    /// </summary>
    public class GraphEdge<T> where T : class
    {
        internal GraphEdge(GraphNode<T> source, GraphNode<T> sink, string label, GraphEdgeSourceAnchor sourceAnchor, GraphEdgeSinkAnchor sinkAnchor)
        {
            Source = source;
            Sink = sink;
            Label = label;
            SourceAnchor = sourceAnchor;
            SinkAnchor = sinkAnchor;
        }

        public GraphNode<T> Source { get; private set; }

        public GraphNode<T> Sink { get; private set; }

        public string Label { get; private set; }

        public GraphEdgeSourceAnchor SourceAnchor { get; private set; }

        public GraphEdgeSinkAnchor SinkAnchor { get; private set; }

        public object SourceData
        {
            get { return SourceAnchor.Item; }
        }

        public object SinkData
        {
            get { return SinkAnchor.Item; }
        }
    }

    /// <summary>
    /// A place on a node where an edge starts or ends.
    /// </summary>
    public abstract class GraphEdgeAnchor
    {
        private event EventHandler IndexChanged;

        protected GraphEdgeAnchor()
        {
            Item = new object();
        }

        /// <summary>
        /// Gets the object that names this output or input of the node.
        /// </summary>
        public object Item { get; private set; }

        internal bool IsJoined { get; set; }

        /// <summary>
        /// Calls the handler whenever the source anchor's place among its node's anchors changes.
        /// </summary>
        public void AddIndexChangedEventListener(GraphEdgeAnchor source, EventHandler handler)
        {
            source.IndexChanged += handler;
        }

        internal static void RaiseIndexChanged(IEnumerable<GraphEdgeAnchor> anchors)
        {
            foreach (GraphEdgeAnchor anchor in anchors.ToList())
            {
                if (anchor.IndexChanged != null)
                {
                    anchor.IndexChanged(anchor, EventArgs.Empty);
                }
            }
        }
    }

    public class GraphEdgeSourceAnchor : GraphEdgeAnchor
    {
    }

    public class GraphEdgeSinkAnchor : GraphEdgeAnchor
    {
    }
}
