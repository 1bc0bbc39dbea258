using System.Windows;
using System.Windows.Controls;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface
{
    /// <summary>
    /// Provides the ability to select DataTemplates at runtime.
    /// </summary>
    public class GraphTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the data template to use when selecting GraphNodeViewModel objects.
        /// </summary>
        public DataTemplate GraphNodeDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template to use when selecting GraphViewModel objects.
        /// </summary>
        public DataTemplate GraphDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template to use when selecting GraphEdgeViewModel objects.
        /// </summary>
        public DataTemplate GraphEdgeDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template to use when selecting GraphEdgeSinkAnchorViewModel objects.
        /// </summary>
        public DataTemplate GraphEdgeSinkAnchorDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data template to use when selecting GraphEdgeSourceAnchorViewModel objects.
        /// </summary>
        public DataTemplate GraphEdgeSourceAnchorDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the LayoutConstants to use during data template selection.  
        /// </summary>
        public LayoutConstants LayoutConstants { get; set; }

        // Public methods (1) 

        /// <summary>
        /// Selects a DataTemplate to use for an item.
        /// </summary>
        /// <param name="item">The item for which to select a template.</param>
        /// <param name="container">The container to which the template is assigned.</param>
        /// <returns>The data template for the item, or an empty data template.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Handle the specific type of item.
            var graphNodeViewModel = item as GraphNodeViewModel<IDataflowItem>;
            // A graph node view model wrapping a DataflowGraph gets the graph template; every
            // other node gets the node template, so this check must stay ahead of the plain node
            // return.
            if (graphNodeViewModel != null)
            {
                if (graphNodeViewModel.Item is DataflowGraph)
                    return GraphDataTemplate;

                return GraphNodeDataTemplate;
            }

            // Only view models whose type argument is exactly IDataflowItem match these casts; a
            // node or edge view model built with another type argument falls through to the empty
            // template.
            if (item is GraphEdgeViewModel<IDataflowItem>)
            {
                return GraphEdgeDataTemplate;
            }
            if (item is GraphEdgeSinkAnchorViewModel)
            {
                return GraphEdgeSinkAnchorDataTemplate;
            }
            // Sink and source anchors are distinct sibling types, so the order of these two checks
            // does not change which template is chosen.
            if (item is GraphEdgeSourceAnchorViewModel)
            {
                return GraphEdgeSourceAnchorDataTemplate;
            }

            // return empty data template.
            return new DataTemplate();
        }
    }
}
