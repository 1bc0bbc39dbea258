/*
 * Builds a small package of tasks and dataflow items, links some of them, and shows the package on
 * the surface. The root package and its graph view model are set up in the constructor. Automatic
 * canvas sizing and auto layout start only once the window has loaded. The toolbox hands a dragged
 * item type to the surface. Anchor and thumb events from the item templates go to the nearest
 * surface that encloses their element. The Delete key removes the selected edge, and edges that
 * would repeat an existing source and sink pair are refused.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DataflowDiagramSurface;
using DataflowDiagramSurface.Behaviors;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Source;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Windows.Controls;

namespace DataflowSurfaceExample
{
    /// <summary>
    /// The host's part: builds a small flow, shows it on the surface, offers item types to drop and
    /// forwards the templates' anchor and thumb events to the surface that holds them.
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // When dragged, each entry is handed over as the Type itself, not as an instance of
            // it.
            toolbox.ItemsSource = new[]
            {
                typeof(AstXmlTaskNode), typeof(AstScriptTaskNode), typeof(AstContainerTaskBaseNode),
                typeof(AstScriptComponentTransformationNode), typeof(AstScriptComponentDestinationNode)
            };

            // The package has no parent, so it is the root. Every child is built with its
            // container as parent and also added to that container's Items through AddItem.
            AstContainerTaskBaseNode package = new AstContainerTaskBaseNode(null) { Name = "Package" };
            AstNode readSettings = AddItem(package, new AstXmlTaskNode(package) { Name = "Read settings" });
            AstNode prepare = AddItem(package, new AstScriptTaskNode(package) { Name = "Prepare" });
            AstContainerTaskBaseNode archive = AddItem(package, new AstContainerTaskBaseNode(package) { Name = "Archive" });
            AddItem(archive, new AstFileSystemTaskNode(archive) { Name = "Copy files" });
            AstNode source = AddItem(package, new AstScriptComponentSourceNode(package) { Name = "Source" });
            AstNode transform = AddItem(package, new AstScriptComponentTransformationNode(package) { Name = "Transform" });
            AstNode join = AddItem(package, new AstMergeJoinNode(package) { Name = "Join" });
            // The join's notifications go to the view model below, which reports two sink anchors.
            join.PropertyChangeNotificationTarget = new MergeJoinViewModel();

            package.Connections.Add(new AstConnection(readSettings, prepare));
            package.Connections.Add(new AstConnection(prepare, archive));
            package.Connections.Add(new AstConnection(source, transform));
            package.Connections.Add(new AstConnection(transform, join));
            package.Connections.Add(new AstConnection(source, join));

            // The graph view model wraps the same package in a DataflowGraph. It gets no tree
            // parent, so it is the root graph. It uses the layout constants of the surface's
            // template selector.
            surface.Container = package;
            surface.GraphViewModel = new GraphViewModel<IDataflowItem>(new DataflowGraph(package), null, surface.GraphTemplateSelector.LayoutConstants);
        }

        /// <summary>
        /// Returns the item as its own type, so a caller such as the archive line keeps the
        /// container type without a cast.
        /// </summary>
        private static TItem AddItem<TItem>(AstContainerTaskBaseNode container, TItem item) where TItem : AstNode
        {
            container.Items.Add(item);
            return item;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The surface sits in its ScrollViewer only once loaded.
            UpdateCanvasSizeOnLoadedBehavior.SetIsEnabled(surface, true);
            UpdateCanvasSizeOnSizeChangedBehavior.SetIsEnabled(surface, true);
            // Auto layout runs after both sizing behaviors are enabled, so the canvas can follow
            // the positions that the layout gives.
            surface.GraphViewModel.AutoLayout.Execute(null);
        }

        private void OnToolboxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            Type itemType = toolbox.SelectedItem as Type;
            // A drag starts only while the left button is held and a type is selected. Plain
            // pointer moves over the toolbox do nothing.
            if (itemType != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // The surface reads a dragged Type as an item type to make.
                DragDrop.DoDragDrop(toolbox, itemType, DragDropEffects.Move);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The surface nearest the focused item holds its selection.
            DataflowSurface selectingSurface = (e.OriginalSource as DependencyObject).GetVisualTreeAncestor<DataflowSurface>() ?? surface;
            // Only a selected edge is acted on. A selected node fails the cast, and Delete then
            // passes through unhandled.
            GraphEdgeViewModel<IDataflowItem> selectedEdge = selectingSurface.SelectedGraphItem as GraphEdgeViewModel<IDataflowItem>;

            if (e.Key == Key.Delete && selectedEdge != null)
            {
                // The selection is cleared before the edge is deleted.
                selectingSurface.SelectedGraphItem = null;
                selectedEdge.Delete();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Items are compared by reference. For example, a second source-to-join edge is cancelled,
        /// while transform-to-join is a different pair and is allowed.
        /// </summary>
        private void OnPreviewAddEdge(object sender, AddEdgeRoutedEventArgs e)
        {
            // One edge between the same two items is enough.
            e.Cancel = e.DataflowGraph.Edges.Any(edge => edge.Source.Item == e.SourceItem && edge.Sink.Item == e.SinkItem);
        }

        private void OnSourceAnchorMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled takes whatever the surface returns, so a press the surface declines goes on
            // routing.
            e.Handled = SurfaceOf(sender).OnSourceAnchorGridMouseLeftButtonDown((Grid)sender);
        }

        private void OnSinkAnchorMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = SurfaceOf(sender).OnSinkAnchorGridMouseLeftButtonDown((Grid)sender);
        }

        private void OnAnchorMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = SurfaceOf(sender).OnAnchorGridMouseMove((Grid)sender);
        }

        private void OnSourceAnchorMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = SurfaceOf(sender).OnSourceAnchorGridMouseUp((Grid)sender);
        }

        private void OnSinkAnchorMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = SurfaceOf(sender).OnSinkAnchorGridMouseUp((Grid)sender);
        }

        private void OnResizeThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            SurfaceOf(sender).ThumbDragStarted((Thumb)sender);
        }

        private void OnResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            SurfaceOf(sender).ThumbDragDelta((Thumb)sender, e.VerticalChange, e.HorizontalChange);
        }

        private void OnResizeThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Completing a drag is a static call, so no surface lookup is needed here.
            DataflowSurface.ThumbDragCompleted((Thumb)sender);
        }

        /// <summary>
        /// Picks the nearest enclosing surface. An anchor or thumb inside a nested container
        /// therefore reaches the container's own surface, not the outer one.
        /// </summary>
        private static DataflowSurface SurfaceOf(object element)
        {
            return ((DependencyObject)element).GetVisualTreeAncestor<DataflowSurface>();
        }

        /// <summary>
        /// The host's view model of a merge join: it shows two sink anchors, and the surface picks
        /// the one on the side where an edge is dropped.
        /// </summary>
        private class MergeJoinViewModel : ILimitedInTransformationViewModel
        {
            /// <summary>
            /// Always two, one sink anchor for each side of the join.
            /// </summary>
            public int SinkAnchorsCount
            {
                get { return 2; }
            }
        }
    }
}
