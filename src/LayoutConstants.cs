namespace DataflowDiagramSurface
{
    /// <summary>
    /// Sizes and spacings that the surface lays out and scrolls with. Each has a working default and
    /// can be set from XAML, for example on the GraphTemplateSelector's LayoutConstants.
    /// </summary>
    public class LayoutConstants
    {
        /// <summary>
        /// Gets or sets the smallest width of a node that is not a container.
        /// </summary>
        public double MinimumNodeWidth { get; set; } = 150;

        /// <summary>
        /// Gets or sets the smallest height of a node that is not a container.
        /// </summary>
        public double MinimumNodeHeight { get; set; } = 50;

        /// <summary>
        /// Gets or sets the smallest width of a container node.
        /// </summary>
        public double MinimumContainerWidth { get; set; } = 250;

        /// <summary>
        /// Gets or sets the smallest height of a container node.
        /// </summary>
        public double MinimumContainerHeight { get; set; } = 150;

        /// <summary>
        /// Gets or sets half the width of a source anchor's hook.
        /// </summary>
        public double SourceAnchorHalfWidth { get; set; } = 7;

        /// <summary>
        /// Gets or sets the height of a source anchor's hook.
        /// </summary>
        public double SourceAnchorHeight { get; set; } = 13;

        /// <summary>
        /// Gets or sets how far below a collapsed node its source anchors sit.
        /// </summary>
        public double SourceAnchorDistanceFromCollapsedNode { get; set; } = 5;

        /// <summary>
        /// Gets or sets the room above a sink node that an edge needs to run straight down to it.
        /// </summary>
        public double SinkAnchorDisplaySpacing { get; set; } = 10;

        /// <summary>
        /// Gets or sets the least vertical run of an edge beside a node.
        /// </summary>
        public double GraphEdgeMinimumVerticalNodeSpacing { get; set; } = 20;

        /// <summary>
        /// Gets or sets the least horizontal gap that an edge keeps from a node.
        /// </summary>
        public double GraphEdgeMinimumHorizontalNodeSpacing { get; set; } = 20;

        /// <summary>
        /// Gets or sets how much deeper each further edge of a node's side bends.
        /// </summary>
        public double AnchorHorizontalSpacingMultiplier { get; set; } = 8;

        /// <summary>
        /// Gets or sets the height that auto layout allows for each further edge leaving a node.
        /// </summary>
        public double AutoLayoutEstimatedEdgeHeight { get; set; } = 20;

        /// <summary>
        /// Gets or sets the height of a container's header that auto layout allows for.
        /// </summary>
        public double AutoLayoutApproximateHeaderHeight { get; set; } = 30;

        /// <summary>
        /// Gets or sets the width that auto layout adds to a container around its nodes.
        /// </summary>
        public double AutoLayoutContainerWidthPadding { get; set; } = 40;

        /// <summary>
        /// Gets or sets the room kept below the lowest item of a surface.
        /// </summary>
        public double ExpandedListBoxItemBoundsHeightPadding { get; set; } = 20;

        /// <summary>
        /// Gets or sets the room kept right of the rightmost item of a surface.
        /// </summary>
        public double ExpandedListBoxItemBoundsWidthPadding { get; set; } = 20;

        /// <summary>
        /// Gets or sets the height that a container grows by beyond a child that reaches its edge.
        /// </summary>
        public double ExpandedListBoxBoundsHeightPadding { get; set; } = 10;

        /// <summary>
        /// Gets or sets the width that a container grows by beyond a child that reaches its edge.
        /// </summary>
        public double ExpandedListBoxBoundsWidthPadding { get; set; } = 10;

        /// <summary>
        /// Gets or sets the width that a resized container keeps beyond its children.
        /// </summary>
        public double ResizedListBoxItemWidthPadding { get; set; } = 10;

        /// <summary>
        /// Gets or sets how much less high the root surface's visible canvas is than its scroll viewer.
        /// </summary>
        public double HeightDifferenceOfScrollContentPresenterAndCanvasHeight { get; set; } = 20;

        /// <summary>
        /// Gets or sets how much less wide the root surface's visible canvas is than its scroll viewer.
        /// </summary>
        public double WidthDifferenceOfScrollContentPresenterAndCanvasWidth { get; set; } = 20;

        /// <summary>
        /// Gets or sets the width of the band at each edge of a viewport where dragging scrolls.
        /// </summary>
        public double DragScrollBandWidth { get; set; } = 30;

        /// <summary>
        /// Gets or sets the distance of one drag scroll step.
        /// </summary>
        public double DragScrollStep { get; set; } = 20;
    }
}
