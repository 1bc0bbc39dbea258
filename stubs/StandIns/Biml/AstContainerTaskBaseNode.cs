// Stand-in for the host's Biml container items (Ixvatro.Languages.Biml.Task), which are not here.
// A container holds the content of a flow: its child items and the connections between them.
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Languages.Biml.Task
{
    public class AstContainerTaskBaseNode : AstNode
    {
        public AstContainerTaskBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            Items = new List<IDataflowItem>();
            Connections = new List<AstConnection>();
        }

        public ContainerConstraintMode ConstraintMode { get; set; }

        /// <summary>
        /// Gets the child items, in the order that a graph of this container shows them.
        /// </summary>
        public List<IDataflowItem> Items { get; private set; }

        /// <summary>
        /// Gets the connections between the child items.
        /// </summary>
        public List<AstConnection> Connections { get; private set; }
    }

    public class AstRetryContainerTaskNode : AstContainerTaskBaseNode
    {
        public AstRetryContainerTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public int RetryCount { get; set; }
    }

    /// <summary>
    /// A connection from one child item of a container to another.
    /// </summary>
    public class AstConnection
    {
        public AstConnection(IDataflowItem source, IDataflowItem sink)
        {
            Source = source;
            Sink = sink;
        }

        public IDataflowItem Source { get; private set; }

        public IDataflowItem Sink { get; private set; }
    }

    public enum ContainerConstraintMode
    {
        Linear,
        Success,
        Failure,
        Completion
    }
}
