using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// Interface marker for a GraphViewModel managing anchor points for a GraphNode.
    /// </summary>
    public interface IGraphViewModel
    {
        GraphViewModel<IDataflowItem> GraphViewModel { get; }
    }

    public interface ILimitedInTransformationViewModel
    {
        /// <summary>
        /// The number of sink anchors the transformation exposes.
        /// </summary>
        int SinkAnchorsCount { get; }
    }

    public interface IPersistedGraphLayoutManager
    {
        /// <summary>
        /// Presumably returns whether a stored layout was found and applied. isCompact chooses
        /// between two separate stored layouts.
        /// </summary>
        bool LoadGraphLayout(bool isCompact, GraphViewModel<IDataflowItem> graphViewModel);
        void StoreGraphLayout(bool isCompact, GraphViewModel<IDataflowItem> graphViewModel);
    }
}
