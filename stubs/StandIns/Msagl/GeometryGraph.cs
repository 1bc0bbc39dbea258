// Stand-in for the old Microsoft.Msagl layout API that the auto layout calls. It wraps the
// geometry graph of NuGet's Msagl package and hands the layout itself to that package.
using System.Collections.Generic;
using Microsoft.Msagl.Core.Routing;
using Microsoft.Msagl.Miscellaneous;
using Microsoft.Msagl.Splines;
using CoreLayout = Microsoft.Msagl.Core.Layout;

namespace Microsoft.Msagl
{
    /// <summary>
    /// A graph of nodes with sizes and edges between them, laid out by CalculateLayout.
    /// </summary>
    public class GeometryGraph
    {
        private readonly CoreLayout.GeometryGraph _graph = new CoreLayout.GeometryGraph();

        /// <summary>
        /// Gets the nodes by their ids.
        /// </summary>
        public Dictionary<string, Node> NodeMap { get; } = new Dictionary<string, Node>();

        /// <summary>
        /// Gets or sets the settings that CalculateLayout uses.
        /// </summary>
        public SugiyamaLayoutSettings LayoutAlgorithmSettings { get; set; }

        /// <summary>
        /// Gets the box around all nodes.
        /// </summary>
        public Rectangle BoundingBox
        {
            get { return new Rectangle(_graph.BoundingBox); }
        }

        public void AddNode(Node node)
        {
            NodeMap[node.Id] = node;
            _graph.Nodes.Add(node.GeometryNode);
        }

        public void RemoveNode(Node node)
        {
            NodeMap.Remove(node.Id);
            _graph.Nodes.Remove(node.GeometryNode);
            _graph.UpdateBoundingBox();
        }

        public void AddEdge(Edge edge)
        {
            _graph.Edges.Add(edge.GeometryEdge);
        }

        public void CalculateLayout()
        {
            LayoutHelpers.CalculateLayout(_graph, LayoutAlgorithmSettings.Settings, null);
        }

        public void Translate(Point delta)
        {
            _graph.Translate(delta.GeometryPoint);
        }
    }

    /// <summary>
    /// A node of a GeometryGraph, sized by its boundary curve.
    /// </summary>
    public class Node
    {
        public Node(string id, Core.Geometry.Curves.ICurve curve)
        {
            Id = id;
            GeometryNode = new CoreLayout.Node(curve, id);
        }

        public string Id { get; private set; }

        public Rectangle BoundingBox
        {
            get { return new Rectangle(GeometryNode.BoundingBox); }
        }

        internal CoreLayout.Node GeometryNode { get; private set; }
    }

    /// <summary>
    /// An edge of a GeometryGraph.
    /// </summary>
    public class Edge
    {
        public Edge(Node source, Node target)
        {
            GeometryEdge = new CoreLayout.Edge(source.GeometryNode, target.GeometryNode);
        }

        public int Weight
        {
            get { return GeometryEdge.Weight; }
            set { GeometryEdge.Weight = value; }
        }

        internal CoreLayout.Edge GeometryEdge { get; private set; }
    }

    /// <summary>
    /// A point of the layout plane.
    /// </summary>
    public struct Point
    {
        public Point(double x, double y)
        {
            GeometryPoint = new Core.Geometry.Point(x, y);
        }

        internal Core.Geometry.Point GeometryPoint { get; private set; }
    }

    /// <summary>
    /// Settings for the layered (Sugiyama) layout.
    /// </summary>
    public class SugiyamaLayoutSettings
    {
        public SugiyamaLayoutSettings()
        {
            // Only the node boxes are read back; the surface draws its own edges. The package's
            // edge routing also fails beside a zero-size node, such as the auto layout's dummy.
            Settings.EdgeRoutingSettings.EdgeRoutingMode = EdgeRoutingMode.None;
        }

        internal Layout.Layered.SugiyamaLayoutSettings Settings { get; } = new Layout.Layered.SugiyamaLayoutSettings();
    }
}

namespace Microsoft.Msagl.Splines
{
    /// <summary>
    /// An ellipse with half axes a and b around a center.
    /// </summary>
    public class Ellipse : Core.Geometry.Curves.Ellipse
    {
        public Ellipse(double a, double b, Point center)
            : base(a, b, center.GeometryPoint)
        {
        }
    }

    /// <summary>
    /// An axis-aligned box; y grows upward, so Top is above Bottom.
    /// </summary>
    public class Rectangle
    {
        private readonly Core.Geometry.Rectangle _rectangle;

        internal Rectangle(Core.Geometry.Rectangle rectangle)
        {
            _rectangle = rectangle;
        }

        public double Left { get { return _rectangle.Left; } }
        public double Right { get { return _rectangle.Right; } }
        public double Top { get { return _rectangle.Top; } }
        public double Bottom { get { return _rectangle.Bottom; } }
        public double Width { get { return _rectangle.Width; } }
        public double Height { get { return _rectangle.Height; } }
    }
}
