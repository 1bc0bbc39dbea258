/*
 * Code-behind for a WPF surface that shows dataflow graph nodes as list box items on a canvas,
 * with nested surfaces inside container nodes. Thumb drags resize a node, then grow each enclosing
 * container or resize the root surface so its scroll viewer can reach the node, while a window hit
 * test flags nodes whose expanders nest inside unrelated nodes. Anchor drags draw a direction
 * line, and the release adds or relocates an edge unless a bubbling preview routed event is
 * cancelled. The anchor fields carry one drag from button down to release, and the bounding box
 * taken at thumb drag start bounds every later delta.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DataflowDiagramSurface.Behaviors;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Graph;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface
{
    public partial class DataflowSurface
    {
        /// <summary>
        /// Source anchor of the edge drag in progress. It is set on source anchor button down, or
        /// set to the moved edge's source anchor on sink anchor button down. AddEdge and
        /// ReplaceEdge read it during the release hit test, and it is cleared after every release.
        /// </summary>
        private GraphEdgeAnchorViewModel _graphEdgeSourceAnchorViewModel;
        /// <summary>
        /// Edge whose sink end is being dragged, found on sink anchor button down. While it is set,
        /// every drop relocates this edge instead of adding a new one. It is cleared together with
        /// the source anchor after each release.
        /// </summary>
        private GraphEdgeViewModel<IDataflowItem> _graphEdgeViewModelBeingMoved;

        public DataflowSurface()
        {
            InitializeComponent();
            // Bring-into-view requests from items are swallowed by default; ScrollItemIntoView
            // lifts this only around its own call.
            SwallowBringIntoView = true;
        }

        // Routed Events
        #region Routed Events

        #region PreviewAddEdge Event
        public static readonly RoutedEvent PreviewAddEdgeEvent = EventManager.RegisterRoutedEvent("PreviewAddEdge", RoutingStrategy.Bubble, typeof(AddEdgeRoutedEventHandler), typeof(DataflowSurface));

        /// <summary>
        /// Because the event bubbles, handlers attached on this surface or on any ancestor see each
        /// proposed edge, and setting Cancel on the arguments stops OnPreviewAddEdge from adding
        /// it.
        /// </summary>
        public event AddEdgeRoutedEventHandler PreviewAddEdge
        {
            add { this.AddHandler(PreviewAddEdgeEvent, value); }
            remove { this.RemoveHandler(PreviewAddEdgeEvent, value); }
        }

        #endregion

        #region PreviewRelocateEdge Event

        /// <summary>
        /// Raised by OnPreviewRelocateEdge before an existing edge moves to new nodes or anchors.
        /// It bubbles like PreviewAddEdgeEvent, and a handler that sets Cancel leaves the edge
        /// where it was.
        /// </summary>
        public static readonly RoutedEvent PreviewRelocateEdgeEvent = EventManager.RegisterRoutedEvent("PreviewRelocateEdge", RoutingStrategy.Bubble, typeof(RelocateEdgeRoutedEventHandler), typeof(DataflowSurface));

        public event RelocateEdgeRoutedEventHandler PreviewRelocateEdge
        {
            add { this.AddHandler(PreviewRelocateEdgeEvent, value); }
            remove { this.RemoveHandler(PreviewRelocateEdgeEvent, value); }
        }

        #endregion

        #endregion

        // Drag
        #region Drag

        public object CachedDragEffects
        {
            get;
            set;
        }

        public Point? DragPoint
        {
            get;
            set;
        }

        public double DragLeft
        {
            get;
            set;
        }

        public double DragTop
        {
            get;
            set;
        }

        // BoundingRectangle
        #region ListBoxItemsBoundingBox
        public Rect ListBoxItemsBoundingBox { get; set; }
        #endregion

        // SwallowBringIntoView
        #region SwallowBringIntoView

        public bool SwallowBringIntoView { get; set; }

        private void OnListBoxItemRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Selecting or focusing an item asks the scroll viewers around it to bring it into view;
            // while swallowed, the view stays where the user left it. This runs on the item, before
            // the list box's own scroll viewer: the request that it raises later, once it has made
            // the item visible, passes on to the host's scroll viewer.
            if (SwallowBringIntoView)
            {
                e.Handled = true;
            }
        }

        #endregion

        #endregion

        // Dependency properties:
        #region GraphTemplateSelector
        public static readonly DependencyProperty GraphTemplateSelectorProperty = DependencyProperty.Register("GraphTemplateSelector", typeof(GraphTemplateSelector), typeof(DataflowSurface));

        /// <summary>
        /// Supplies the LayoutConstants used by the sizing, scrolling and layout methods here.
        /// Every use dereferences it without a null check, so it must be set before the surface is
        /// sized, dragged or given a graph view model.
        /// </summary>
        public GraphTemplateSelector GraphTemplateSelector
        {
            get { return (GraphTemplateSelector)GetValue(GraphTemplateSelectorProperty); }
            set { SetValue(GraphTemplateSelectorProperty, value); }
        }
        #endregion

        #region PersistedGraphLayoutManager
        public static readonly DependencyProperty PersistedGraphLayoutManagerProperty = DependencyProperty.Register("PersistedGraphLayoutManager", typeof(IPersistedGraphLayoutManager), typeof(DataflowSurface));

        public IPersistedGraphLayoutManager PersistedGraphLayoutManager
        {
            get { return (IPersistedGraphLayoutManager)GetValue(PersistedGraphLayoutManagerProperty); }
            set { SetValue(PersistedGraphLayoutManagerProperty, value); }
        }
        #endregion

        #region CollapsedExpanderHeight
        #region CollapsedExpanderHeight Methods
        /// <summary>
        /// Attached-property accessors; both throw ArgumentNullException for a null element instead
        /// of calling GetValue or SetValue on it.
        /// </summary>
        public static double GetCollapsedExpanderHeight(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (double)element.GetValue(CollapsedExpanderHeightProperty);
        }

        public static void SetCollapsedExpanderHeight(DependencyObject element, double value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(CollapsedExpanderHeightProperty, value);
        }

        /// <summary>
        /// Copies the attached value into the node view model's CollapsedHeight, but only when the
        /// value is set on a Grid named "Header" whose DataContext is a node view model; on any
        /// other element the value is only stored. For example, setting 28 on such a Header grid
        /// gives its node a CollapsedHeight of 28.
        /// </summary>
        private static void OnCollapsedExpanderHeightPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = o as Grid;
            if (grid != null)
            {
                if (grid.Name == "Header")
                {
                    GraphNodeViewModel<IDataflowItem> graphNodeViewModel = grid.DataContext as GraphNodeViewModel<IDataflowItem>;
                    if (graphNodeViewModel != null)
                    {
                        graphNodeViewModel.CollapsedHeight = (double)e.NewValue;
                    }
                }
            }
        }

        /// <summary>
        /// Height of the Expander control in its collapsed state.
        /// </summary>
        public static readonly DependencyProperty CollapsedExpanderHeightProperty = DependencyProperty.RegisterAttached("CollapsedExpanderHeight", typeof(double), typeof(DataflowSurface), new PropertyMetadata(0.0, new PropertyChangedCallback(OnCollapsedExpanderHeightPropertyChanged)));

        #endregion
        #endregion

        #region Container

        public IFrameworkItem Container
        {
            get { return (IFrameworkItem)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }

        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register("Container", typeof(IFrameworkItem), typeof(DataflowSurface));

        #endregion

        #region GraphViewModel

        public GraphViewModel<IDataflowItem> GraphViewModel
        {
            get { return (GraphViewModel<IDataflowItem>)GetValue(GraphViewModelProperty); }
            set { SetValue(GraphViewModelProperty, value); }
        }

        /// <summary>
        /// Moves the AutoLayoutExecuted subscription from the old view model to the new one, so
        /// only the current graph's auto layout resizes this surface, and hands the new view model
        /// the root layout constants. GraphTemplateSelector must already be set when a non-null
        /// view model arrives, because its LayoutConstants are read here. Setting the property to
        /// null only unsubscribes.
        /// </summary>
        private static void OnGraphViewModelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DataflowSurface dataflowSurface = o as DataflowSurface;
            if (dataflowSurface != null)
            {
                GraphViewModel<IDataflowItem> oldGraphViewModel = e.OldValue as GraphViewModel<IDataflowItem>;
                if (oldGraphViewModel != null)
                {
                    oldGraphViewModel.AutoLayoutExecuted -= dataflowSurface.OnAutoLayoutExecuted;
                }

                GraphViewModel<IDataflowItem> newGraphViewModel = e.NewValue as GraphViewModel<IDataflowItem>;
                if (newGraphViewModel != null)
                {
                    // Ensure DataflowSurface reacts to auto layout
                    newGraphViewModel.AutoLayoutExecuted += dataflowSurface.OnAutoLayoutExecuted;

                    // Pass in root layout constants.
                    newGraphViewModel.RootLayoutConstants = dataflowSurface.GraphTemplateSelector.LayoutConstants;
                }
            }
        }

        /// <summary>
        /// The metadata carries only the change callback, so the default value is null and no
        /// subscription exists until a view model is assigned.
        /// </summary>
        public static readonly DependencyProperty GraphViewModelProperty = DependencyProperty.Register("GraphViewModel", typeof(GraphViewModel<IDataflowItem>), typeof(DataflowSurface), new FrameworkPropertyMetadata(OnGraphViewModelChanged));

        #endregion

        #region SelectedGraphItem

        /// <summary>
        /// SelectedItemChanged writes this with SetCurrentValue, which keeps any binding on the
        /// property in place.
        /// </summary>
        public GraphItemViewModel SelectedGraphItem
        {
            get { return (GraphItemViewModel)GetValue(SelectedGraphItemProperty); }
            set { SetValue(SelectedGraphItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedGraphItemProperty = DependencyProperty.Register("SelectedGraphItem", typeof(GraphItemViewModel), typeof(DataflowSurface));

        #endregion

        #region ZIndex

        /// <summary>
        /// Counter raised by one on each overlap evaluation; the new value is copied onto the
        /// evaluated node and all its ancestors, so the most recently evaluated chain holds the
        /// highest value. It starts at 0.
        /// </summary>
        public int ZIndex
        {
            get { return (int)GetValue(ZIndexProperty); }
            set { SetValue(ZIndexProperty, value); }
        }

        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.Register("ZIndex", typeof(int), typeof(DataflowSurface));

        #endregion

        // Utility methods:
        #region Utility Methods

        public static bool IsRootDataflowSurface(DataflowSurface dataflowSurface)
        {
            // A surface counts as the root only when no DataflowSurface sits above it in the
            // visual tree; any surface with a DataflowSurface ancestor returns false.
            if (WpfHelper.GetVisualTreeAncestor<DataflowSurface>(dataflowSurface) != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Climbs the ListBoxItem ancestors until none is left and returns the last one found,
        /// which is the container of the outermost node holding the given item. An item with no
        /// ListBoxItem ancestor is returned as it is.
        /// </summary>
        private static ListBoxItem GetOutermostListBoxItem(ListBoxItem listBoxItem)
        {
            ListBoxItem outermostListBoxItem = listBoxItem;
            ListBoxItem parent;
            do
            {
                parent = WpfHelper.GetVisualTreeAncestor<ListBoxItem>(outermostListBoxItem);
                if (parent != null)
                {
                    outermostListBoxItem = parent;
                }
            } while (parent != null);

            return outermostListBoxItem;
        }

        /// <summary>
        /// Finds the root surface for an item in three hops: its outermost list box item, the
        /// Canvas above that item, and the DataflowSurface above that canvas. Any missing hop
        /// yields null, and UpdateRootSurfaceSize then leaves the size alone.
        /// </summary>
        private static DataflowSurface GetRootDataflowSurface(ListBoxItem listBoxItem)
        {
            ListBoxItem outermostListBoxItem = GetOutermostListBoxItem(listBoxItem);

            if (outermostListBoxItem == null)
            {
                return null;
            }

            Canvas canvas = WpfHelper.GetVisualTreeAncestor<Canvas>(outermostListBoxItem);

            if (canvas == null)
            {
                return null;
            }

            DataflowSurface dataflowSurface = WpfHelper.GetVisualTreeAncestor<DataflowSurface>(canvas);

            if (dataflowSurface == null)
            {
                return null;
            }

            return dataflowSurface;
        }

        /// <summary>
        /// The scroll viewer above the root surface; its viewport size decides when the surface may
        /// shrink back or must grow.
        /// </summary>
        public static ScrollViewer GetRootScrollViewer(DataflowSurface rootDataflowSurface)
        {
            return WpfHelper.GetVisualTreeAncestor<ScrollViewer>(rootDataflowSurface);
        }

        /// <summary>
        /// Padded bounding box width and height measured by the previous shrink check. A later
        /// shrink clears the explicit size only when this previous box was larger than the visible
        /// area, so the surface is not reset on every small move inside the viewport.
        /// </summary>
        private double _prevSurfaceItemsBoundingBoxWidth;
        private double _prevSurfaceItemsBoundingBoxHeight;

        /// <summary>
        /// Shrink path for the height, taken when the item's bottom lies above the surface bottom.
        /// The padded box of all items in the item's list box is compared with the visible height.
        /// Example with a visible height of 600: a box of 450 after a previous box of 700 clears
        /// Height so layout sizes the surface again; a box of 650 sets Height to 650; a box of 450
        /// after a previous 500 leaves the height as it is.
        /// </summary>
        private void VerticallyShrinkSurface(DataflowSurface rootSurface, ScrollViewer scrollViewer, ListBoxItem listBoxItem)
        {
            Rect surfaceItemsBoundingBox = GetListBoxItemsBoundingBox(WpfHelper.GetVisualTreeAncestor<ListBox>(listBoxItem));

            surfaceItemsBoundingBox.Height += GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;

            // Visible height is the scroll viewer's ActualHeight less the constant gap between its
            // content presenter and the canvas.
            double surfaceVisibleHeight = scrollViewer.ActualHeight - GraphTemplateSelector.LayoutConstants.HeightDifferenceOfScrollContentPresenterAndCanvasHeight;

            // If boundary width of items no longer require the Surface element to be as large, then clear height property.
            if (surfaceItemsBoundingBox.Height <= surfaceVisibleHeight && surfaceVisibleHeight < _prevSurfaceItemsBoundingBoxHeight)
            {
                rootSurface.ClearValue(HeightProperty);
            }
            // Only shrink to be as wide as surface scroll container. Otherwise too much blank space is revealed.
            else if (surfaceItemsBoundingBox.Height >= surfaceVisibleHeight)
            {
                rootSurface.SetCurrentValue(HeightProperty, surfaceItemsBoundingBox.Height);
            }

            // Stored on every call, whichever branch ran, for the next comparison.
            _prevSurfaceItemsBoundingBoxHeight = surfaceItemsBoundingBox.Height;
        }

        /// <summary>
        /// Width counterpart of VerticallyShrinkSurface, with the same three outcomes measured
        /// against the scroll viewer's visible width and the stored previous width.
        /// </summary>
        private void HorizontallyShrinkSurface(DataflowSurface rootSurface, ScrollViewer scrollViewer, ListBoxItem listBoxItem)
        {
            Rect surfaceItemsBoundingBox = GetListBoxItemsBoundingBox(WpfHelper.GetVisualTreeAncestor<ListBox>(listBoxItem));

            // Padding is added as for the height, so the width set here is the one that the grow
            // check in UpdateRootSurfaceSize asks for.
            surfaceItemsBoundingBox.Width += GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsWidthPadding;

            double surfaceVisibleWidth = scrollViewer.ActualWidth - GraphTemplateSelector.LayoutConstants.WidthDifferenceOfScrollContentPresenterAndCanvasWidth;

            // If boundary width of items no longer require the Surface element to be as large, then clear width property.
            if (surfaceItemsBoundingBox.Width <= surfaceVisibleWidth && surfaceVisibleWidth < _prevSurfaceItemsBoundingBoxWidth)
            {
                rootSurface.ClearValue(WidthProperty);
            }
            // Only shrink to be as wide as surface scroll container. Otherwise too much blank space is revealed.
            else if (surfaceItemsBoundingBox.Width >= surfaceVisibleWidth)
            {
                rootSurface.SetCurrentValue(WidthProperty, surfaceItemsBoundingBox.Width);
            }

            _prevSurfaceItemsBoundingBoxWidth = surfaceItemsBoundingBox.Width;
        }

        /// <summary>
        /// Keeps the root surface large enough to hold an item at the given left and top. Each axis
        /// grows when the item's far edge plus padding passes the surface's ActualHeight or
        /// ActualWidth, and takes the shrink path when it falls short. Example: ActualHeight 500,
        /// top 420, item Height 100 and padding 20 give a bottom of 540 and a difference of -40, so
        /// Height becomes 540. Both axes are handled in one call.
        /// </summary>
        public void UpdateRootSurfaceSize(ListBoxItem listBoxItem, double leftPosition, double topPosition)
        {
            DataflowSurface rootDataflowSurface = GetRootDataflowSurface(listBoxItem);
            if (rootDataflowSurface == null)
            {
                return;
            }

            // A root surface with no scroll viewer above it is never resized here, not even to
            // grow.
            ScrollViewer rootScrollViewer = GetRootScrollViewer(rootDataflowSurface);

            if (rootScrollViewer == null)
            {
                return;
            }

            // Uses the item's Height rather than ActualHeight, as just set by ResizeListBoxItem; a
            // NaN Height makes the difference NaN, and then neither branch runs.
            double bottomPosition = topPosition + listBoxItem.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;
            double bottomTopPositionDifference = rootDataflowSurface.ActualHeight - bottomPosition;

            if (bottomTopPositionDifference < 0)
            {
                double newRootSurfaceHeight = rootDataflowSurface.ActualHeight + Math.Abs(bottomTopPositionDifference);
                rootDataflowSurface.SetCurrentValue(HeightProperty, newRootSurfaceHeight);
            }
            else if (bottomTopPositionDifference > 0)
            {
                // Only a strictly positive gap takes the shrink path; a gap of exactly zero leaves
                // the height alone.
                VerticallyShrinkSurface(rootDataflowSurface, rootScrollViewer, listBoxItem);
            }

            double rightPosition = leftPosition + listBoxItem.Width + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsWidthPadding;
            double rightLeftPositionDifference = rootDataflowSurface.ActualWidth - rightPosition;

            if (rightLeftPositionDifference < 0)
            {
                double newRootSurfaceWidth = rootDataflowSurface.ActualWidth + Math.Abs(rightLeftPositionDifference);
                rootDataflowSurface.SetCurrentValue(WidthProperty, newRootSurfaceWidth);
            }
            else if (rightLeftPositionDifference > 0)
            {
                HorizontallyShrinkSurface(rootDataflowSurface, rootScrollViewer, listBoxItem);
            }
        }

        /// <summary>
        /// Sizes the root surface from all its items at once, as after an auto layout. Unlike the
        /// per-item overload it measures against the scroll viewer instead of the surface, and
        /// clears the explicit size whenever the padded box fits. Example: viewport height 600, box
        /// bottom 630 and padding 20 give a difference of -50, so Height becomes 650; a box bottom
        /// of 500 clears Height.
        /// </summary>
        public void UpdateRootSurfaceSize()
        {
            // Only the root surface resizes itself here; a nested surface returns at once.
            if (!DataflowSurface.IsRootDataflowSurface(this))
            {
                return;
            }

            ScrollViewer rootScrollViewer = GetRootScrollViewer(this);

            if (rootScrollViewer == null)
            {
                return;
            }

            // The box always includes the canvas origin (see GetListBoxItemsBoundingBox), so its
            // Top and Left are at most 0 and its Height reaches down to the lowest item's bottom.
            Rect surfaceItemsBoundingBox = GetListBoxItemsBoundingBox(this.listBox);

            double bottomPosition = surfaceItemsBoundingBox.Top + surfaceItemsBoundingBox.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;
            double bottomTopPositionDifference = rootScrollViewer.ActualHeight - bottomPosition;

            if (bottomTopPositionDifference < 0)
            {
                double newRootSurfaceHeight = rootScrollViewer.ActualHeight + Math.Abs(bottomTopPositionDifference);
                SetCurrentValue(HeightProperty, newRootSurfaceHeight);
            }
            else if (bottomTopPositionDifference >= 0)
            {
                ClearValue(HeightProperty);
            }

            double rightPosition = surfaceItemsBoundingBox.Left + surfaceItemsBoundingBox.Width + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsWidthPadding;
            double rightLeftPositionDifference = rootScrollViewer.ActualWidth - rightPosition;

            if (rightLeftPositionDifference < 0)
            {
                double newRootSurfaceWidth = rootScrollViewer.ActualWidth + Math.Abs(rightLeftPositionDifference);
                SetCurrentValue(WidthProperty, newRootSurfaceWidth);
            }
            else if (rightLeftPositionDifference >= 0)
            {
                ClearValue(WidthProperty);
            }
        }

        /// <summary>
        /// Wraps the per-item resize for a root surface and scrolls the item into view only when
        /// that call changed the surface's Width or Height. Width and Height are NaN while unset,
        /// and Double.Equals treats two NaNs as equal, so a surface that stays unsized counts as
        /// unchanged.
        /// </summary>
        private void UpdateRootSurfaceSize(DataflowSurface rootDataflowSurface, ListBoxItem listBoxItem)
        {
            // The passed surface is the one checked; a call for a nested surface does nothing.
            if (!IsRootDataflowSurface(rootDataflowSurface))
            {
                return;
            }

            Size oldSurfaceSize = new Size(rootDataflowSurface.Width, rootDataflowSurface.Height);

            UpdateRootSurfaceSize(listBoxItem, Canvas.GetLeft(listBoxItem), Canvas.GetTop(listBoxItem));

            Size newSurfaceSize = new Size(rootDataflowSurface.Width, rootDataflowSurface.Height);

            // If the surface size changed, then scroll the resized listbox item into view.
            if (!newSurfaceSize.Height.Equals(oldSurfaceSize.Height) || !newSurfaceSize.Width.Equals(oldSurfaceSize.Width))
            {
                ScrollViewer scrollViewer = GetRootScrollViewer(rootDataflowSurface);
                // The item's rectangle in canvas coordinates, taken after the resize, is what
                // DropBehavior.ScrollToItem is given together with the root's layout constants.
                Rect itemBounds = new Rect(Canvas.GetLeft(listBoxItem), Canvas.GetTop(listBoxItem), listBoxItem.Width, listBoxItem.Height);

                DropBehavior.ScrollToItem(scrollViewer, itemBounds, rootDataflowSurface.GraphTemplateSelector.LayoutConstants);
            }
        }

        /// <summary>
        /// Scrolls the selected node into view, or for a nested node the container of its outermost
        /// node. A selected edge or any other non-node finds no item, and nothing scrolls.
        /// </summary>
        public void ScrollSelectedItemIntoView()
        {
            ScrollItemIntoView(SelectedGraphItem, true);
        }

        private void ScrollItemIntoView(object item, bool scrollToTopmostItem)
        {
            ListBoxItem listBoxItem = GetListBoxItem(item as GraphNodeViewModel<IDataflowItem>, scrollToTopmostItem);
            if (listBoxItem != null)
            {
                // BringIntoView raises its request right away from the item, so swallowing must be
                // off during the call and on again just after; it is set back to true whatever it
                // held before.
                SwallowBringIntoView = false;
                listBoxItem.BringIntoView();
                SwallowBringIntoView = true;
            }
        }

        /// <summary>
        /// Raises ZIndex, stamps it on the node and every ancestor, and reruns the overlap check
        /// for each of them, since a change to a nested node can also change how its containers
        /// overlap others. Each node's container is looked up from this surface's list box first
        /// and then from the list boxes above it.
        /// </summary>
        public void EvaluateObfuscationAndImpersonation(GraphNodeViewModel<IDataflowItem> graphNodeViewModel)
        {
            if (graphNodeViewModel == null)
            {
                return;
            }

            // Increase z-index to ensure current node is above all others.
            SetCurrentValue(ZIndexProperty, ZIndex + 1);

            foreach (GraphNodeViewModel<IDataflowItem> node in graphNodeViewModel.GetAllAncestorsAndSelf())
            {
                node.ZIndex = ZIndex;

                EvaluateObfuscationAndImpersonationOf(node, GetListBoxItem(listBox, node));
            }
        }

        /// <summary>
        /// Entry used by thumb drags: resolves the item's node view model and does nothing for an
        /// item without one.
        /// </summary>
        public void EvaluateObfuscationAndImpersonation(ListBoxItem listBoxItem)
        {
            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = GetGraphNodeViewModel(listBoxItem);
            if (graphNodeViewModel == null)
            {
                return;
            }

            EvaluateObfuscationAndImpersonation(graphNodeViewModel);
        }

        /// <summary>
        /// Decides whether a node's expander and an unrelated node's expander nest inside one
        /// another in window coordinates. The hit test over the node's expander rectangle gathers
        /// expanders through its filter, the node's own expander is dropped, and each remaining one
        /// belonging to another node that is neither its ancestor nor descendant is tested for full
        /// containment either way. The first match sets IsObscuringOrImpersonating with a message
        /// naming both nodes and returns; with no match the flag is cleared. Without a list box
        /// item, window or expander nothing changes.
        /// </summary>
        private static void EvaluateObfuscationAndImpersonationOf(GraphNodeViewModel<IDataflowItem> nodeViewModel, ListBoxItem nodeListBoxItem)
        {
            List<Expander> hitExpanders = new List<Expander>();

            if (nodeListBoxItem != null)
            {
                Window window = WpfHelper.GetVisualTreeAncestor<Window>(nodeListBoxItem);
                Expander expander = WpfHelper.GetVisualChild<Expander>(nodeListBoxItem);

                if (window != null && expander != null)
                {
                    Rect expanderBounds = GetBounds<Window>(expander);
                    var expanderBoundsGeometry = new RectangleGeometry(expanderBounds);

                    // The filter records expanders and always continues so the walk reaches nested
                    // and overlapping nodes; the result callback only continues, because the
                    // decision is made from the bounds afterwards.
                    VisualTreeHelper.HitTest(window, 
                        (DependencyObject obj) =>
                        {
                            Expander hitExpander = obj as Expander;
                            if (hitExpander != null)
                            {
                                hitExpanders.Add(hitExpander);
                            }

                            return HitTestFilterBehavior.Continue;
                        }, 
                        (HitTestResult e) =>
                        {
                            return HitTestResultBehavior.Continue;
                        },
                        new GeometryHitTestParameters(expanderBoundsGeometry));

                    hitExpanders.Remove(expander);

                    foreach (Expander hitExpander in hitExpanders)
                    {
                        GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel = GetGraphNodeViewModel(hitExpander);

                        if (hitGraphNodeViewModel != null && hitGraphNodeViewModel != nodeViewModel)
                        {
                            // Ancestors and descendants are skipped because a container's expander
                            // is expected to enclose its own children.
                            if (!hitGraphNodeViewModel.IsAncestorOf(nodeViewModel) && !hitGraphNodeViewModel.IsDescendantOf(nodeViewModel))
                            {
                                Rect hitExpanderBounds = GetBounds<Window>(hitExpander);

                                // Only full containment counts; expanders that overlap in part
                                // match neither branch. Example: own bounds (100,100,80,40) inside
                                // another node's (50,50,300,200) give the NodeIsNotAChild message;
                                // the reverse gives the NodeIsCoveringAnotherNode message.
                                if (hitExpanderBounds.Contains(expanderBounds))
                                {
                                    nodeViewModel.IsObscuringOrImpersonating = true;
                                    nodeViewModel.IsObscuringOrImpersonatingMessage = String.Format(CultureInfo.CurrentCulture, Properties.Resources.NodeIsNotAChild, GetGraphNodeName(expander), GetGraphNodeName(hitExpander));
                                    return;
                                }
                                else if (expanderBounds.Contains(hitExpanderBounds))
                                {
                                    nodeViewModel.IsObscuringOrImpersonating = true;
                                    nodeViewModel.IsObscuringOrImpersonatingMessage = String.Format(CultureInfo.CurrentCulture, Properties.Resources.NodeIsCoveringAnotherNode, GetGraphNodeName(expander), GetGraphNodeName(hitExpander));
                                    return;
                                }
                            }
                        }
                    }
                    nodeViewModel.IsObscuringOrImpersonating = false;
                }
            }
        }

        /// <summary>
        /// Resolves a node to its generated container by walking its ancestor chain from the
        /// outermost node down, asking each level's list box for the container and then taking the
        /// list box inside that container for the next level. If a level has no container the
        /// result is null; if a container has no inner list box the walk stops and returns that
        /// container.
        /// </summary>
        private ListBoxItem GetListBoxItem(GraphNodeViewModel<IDataflowItem> graphNodeViewModel, bool returnTopmostItem)
        {
            var nestedListBox = listBox;
            ListBoxItem listBoxItem = null;

            if (graphNodeViewModel != null)
            {
                // Reverse turns the ancestors-and-self list around so index 0 is the outermost
                // node, which the loop below relies on.
                List<GraphNodeViewModel<IDataflowItem>> ancestorGraphNodeViewModels = graphNodeViewModel.GetAllAncestorsAndSelf().Reverse().ToList();

                for (int i = 0; i < ancestorGraphNodeViewModels.Count && nestedListBox != null; i++)
                {
                    listBoxItem = nestedListBox.ItemContainerGenerator.ContainerFromItem(ancestorGraphNodeViewModels[i]) as ListBoxItem;
                    nestedListBox = listBoxItem != null ? WpfHelper.GetVisualChild<ListBox>(listBoxItem) : null;

                    // When returnTopmostItem is set, the loop stops after the outermost node's
                    // container and returns that one.
                    if (i == 0 && returnTopmostItem)
                    {
                        break;
                    }
                }
            }

            return listBoxItem;
        }

        /// <summary>
        /// Looks for the node's container in this list box and, failing that, in each list box
        /// above it in turn, so a node can be found starting from any list box nested below its
        /// own. Returns null once no list box is left.
        /// </summary>
        private static ListBoxItem GetListBoxItem(ListBox nestedListBox, GraphNodeViewModel<IDataflowItem> nodeViewModel)
        {
            // ContainerFromItem gives null for an item that is not in this list box or has no
            // generated container yet.
            ListBoxItem listBoxItem = nestedListBox.ItemContainerGenerator.ContainerFromItem(nodeViewModel) as ListBoxItem;

            // Found node.
            if (listBoxItem != null)
            {
                return listBoxItem;
            }

            // Keep looking if we didn't find it at the current surface
            ListBox parentListBox = WpfHelper.GetVisualTreeAncestor<ListBox>(nestedListBox);
            if (parentListBox != null)
            {
                return GetListBoxItem(parentListBox, nodeViewModel);
            }

            // Didn't find anything.
            return null;
        }

        /// <summary>
        /// Get the left, top, width, and height of a framework element relative to an ancestor framework element.
        /// </summary>
        /// <typeparam name="T">FrameworkElement type of the ancestor used for the relative transformation.</typeparam>
        /// <param name="frameworkElement">FrameworkElement used in the transformation.</param>
        /// <returns>A relative rectangle for position and size.</returns>
        public static Rect GetBounds<T>(FrameworkElement frameworkElement) where T : FrameworkElement
        {
            // Returns an all-zero rectangle (new Rect() is 0,0,0,0, not Rect.Empty) when the
            // element is null or has no ancestor of type T. Only the top-left corner is
            // transformed; the size is the untransformed ActualWidth and ActualHeight, so a scale
            // between element and ancestor is not reflected in it.
            if (frameworkElement != null)
            {
                T parent = WpfHelper.GetVisualTreeAncestor<T>(frameworkElement);

                if (parent != null)
                {
                    Point topLeft = frameworkElement.TransformToAncestor(parent).Transform(new Point(0, 0));
                    return new Rect(topLeft.X, topLeft.Y, frameworkElement.ActualWidth, frameworkElement.ActualHeight);
                }
            }

            return new Rect();
        }

        /// <summary>
        /// Names a node for the overlap message: a plain node by its NodeTypeName, a container by
        /// its RootContainerName. An element without a node view model gives an empty string.
        /// </summary>
        private static string GetGraphNodeName(FrameworkElement frameworkElement)
        {
            if (frameworkElement != null)
            {
                GraphNodeViewModel<IDataflowItem> graphNodeViewModel = frameworkElement.DataContext as GraphNodeViewModel<IDataflowItem>;
                if (graphNodeViewModel != null)
                {
                    return !graphNodeViewModel.IsContainer ? graphNodeViewModel.NodeTypeName : graphNodeViewModel.RootContainerName;
                }
            }

            return String.Empty;
        }

        private static GraphNodeViewModel<IDataflowItem> GetGraphNodeViewModel(FrameworkElement frameworkElement)
        {
            if (frameworkElement != null)
            {
                return frameworkElement.DataContext as GraphNodeViewModel<IDataflowItem>;
            }

            return null;
        }

        /// <summary>
        /// Called when an item inside a nested list box changed; grows the enclosing container node
        /// so the item fits inside its inner border. Example: parent list box ActualHeight 300, top
        /// border 2, item at Y 250 with Height 80 give 330 - 298 = 32, plus
        /// ExpandedListBoxBoundsHeightPadding. A list box that is not inside a ListBoxItem is left
        /// alone.
        /// </summary>
        public void ExpandListBoxToBounds(ListBox parentListBox, Rect changedListBoxItemBounds)
        {
            ListBoxItem listBoxItemContainer = WpfHelper.GetVisualTreeAncestor<ListBoxItem>(parentListBox);
            if (listBoxItemContainer != null)
            {
                double horizontalBorderThickness = GetHorizontalBorderThickness(listBoxItemContainer);
                double verticalBorderThickness = GetVerticalBorderThickness(listBoxItemContainer);

                double heightDifference = GetHeightDifference(parentListBox.ActualHeight, changedListBoxItemBounds, horizontalBorderThickness) + GraphTemplateSelector.LayoutConstants.ExpandedListBoxBoundsHeightPadding;
                double widthDifference = GetWidthDifference(parentListBox.ActualWidth, changedListBoxItemBounds, verticalBorderThickness) + GraphTemplateSelector.LayoutConstants.ExpandedListBoxBoundsWidthPadding;

                // The growth is passed as if the container's Bottom and Right thumbs were dragged
                // by these amounts, so ResizeListBoxItem applies its own limits and then repeats
                // this check one level further up.
                ExpandListBoxItemToBounds(listBoxItemContainer, heightDifference, widthDifference);
            }
        }

        /// <summary>
        /// Only positive differences grow the container; a Stretch alignment matches no case in
        /// ResizeListBoxItem, so that axis stays as it is. When both differences are zero or
        /// negative nothing happens, and the container never shrinks here.
        /// </summary>
        private void ExpandListBoxItemToBounds(ListBoxItem listBoxItemContainer, double verticalHeightDifference, double horizontalWidthDifference)
        {
            if (verticalHeightDifference > 0 && horizontalWidthDifference > 0)
            {
                ResizeListBoxItem(listBoxItemContainer, VerticalAlignment.Bottom, HorizontalAlignment.Right, verticalHeightDifference, horizontalWidthDifference);
            }
            else if (verticalHeightDifference > 0)
            {
                ResizeListBoxItem(listBoxItemContainer, VerticalAlignment.Bottom, HorizontalAlignment.Stretch, verticalHeightDifference, 0);
            }
            else if (horizontalWidthDifference > 0)
            {
                ResizeListBoxItem(listBoxItemContainer, VerticalAlignment.Stretch, HorizontalAlignment.Right, 0, horizontalWidthDifference);
            }
        }

        /// <summary>
        /// Distance by which the item's bottom passes the parent's inner bottom, where the inside
        /// is the parent height less the top border thickness only; negative when the item fits.
        /// </summary>
        private static double GetHeightDifference(double parentContainerHeight, Rect changedItemBounds, double horizontalBorderThickness)
        {
            double bottomLeftCornerPositionY = changedItemBounds.Y + changedItemBounds.Height;
            double insidePortionOfParentBoundHeight = parentContainerHeight - horizontalBorderThickness;

            return bottomLeftCornerPositionY - insidePortionOfParentBoundHeight;
        }

        /// <summary>
        /// Same for the right edge, subtracting the left and right border thicknesses together.
        /// </summary>
        private static double GetWidthDifference(double parentContainerWidth, Rect changedItemBounds, double verticalBorderThickness)
        {
            double topRightCornerPositionX = changedItemBounds.X + changedItemBounds.Width;
            double insidePortionOfParentBoundWidth = parentContainerWidth - verticalBorderThickness;

            return topRightCornerPositionX - insidePortionOfParentBoundWidth;
        }

        /// <summary>
        /// Reads the border named "dataflowGraphNodeHostBorder" from the template of the Expander
        /// found under the item; 0 is returned when the expander or the border cannot be found.
        /// GetVerticalBorderThickness reads the same border.
        /// </summary>
        private static double GetHorizontalBorderThickness(ListBoxItem listBoxItem)
        {
            Expander expander = WpfHelper.GetVisualChild<Expander>(listBoxItem);

            if (expander != null)
            {
                Border hostBorder = expander.Template.FindName("dataflowGraphNodeHostBorder", expander) as Border;

                if (hostBorder != null)
                {
                    return hostBorder.BorderThickness.Top;
                }
            }

            return 0;
        }

        private static double GetVerticalBorderThickness(ListBoxItem listBoxItem)
        {
            Expander expander = WpfHelper.GetVisualChild<Expander>(listBoxItem);

            if (expander != null)
            {
                Border hostBorder = expander.Template.FindName("dataflowGraphNodeHostBorder", expander) as Border;

                if (hostBorder != null)
                {
                    return hostBorder.BorderThickness.Left + hostBorder.BorderThickness.Right;
                }
            }

            return 0;
        }

        /// <summary>
        /// Starts a thumb resize. Only when the mouse capture succeeds is the box of the nested
        /// items recorded in ListBoxItemsBoundingBox, which ResizeListBoxItem then uses as the
        /// lower limit for containers until the next drag starts. Returns false for a null thumb or
        /// a failed capture.
        /// </summary>
        public bool ThumbDragStarted(Thumb thumb)
        {
            if (thumb != null)
            {
                if (thumb.CaptureMouse())
                {
                    ListBoxItem listBoxItem = WpfHelper.GetVisualTreeAncestor<ListBoxItem>(thumb);
                    SetListBoxItemsBoundingBox(listBoxItem);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies one drag step through ResizeListBoxItem and then reruns the overlap check for
        /// the item. The thumb's own alignments pick the edges, so a bottom-right thumb resizes
        /// down and to the right. Returns true for any non-null thumb, even one outside a
        /// ListBoxItem.
        /// </summary>
        public bool ThumbDragDelta(Thumb thumb, double verticalChange, double horizontalChange)
        {
            if (thumb != null)
            {
                ListBoxItem listBoxItem = WpfHelper.GetVisualTreeAncestor<ListBoxItem>(thumb);
                if (listBoxItem != null)
                {
                    ResizeListBoxItem(listBoxItem, thumb.VerticalAlignment, thumb.HorizontalAlignment, verticalChange, horizontalChange);
                    EvaluateObfuscationAndImpersonation(listBoxItem);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Ends a thumb drag by releasing capture; returns false when the thumb did not hold the
        /// mouse.
        /// </summary>
        public static bool ThumbDragCompleted(Thumb thumb)
        {
            if (thumb != null)
            {
                if (thumb.IsMouseCaptured)
                {
                    thumb.ReleaseMouseCapture();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Snapshots the items of the list box inside the given item; for an item with no inner
        /// list box the result is the all-zero rectangle.
        /// </summary>
        public void SetListBoxItemsBoundingBox(ListBoxItem listBoxItem)
        {
            var nestedListBox = WpfHelper.GetVisualChild<ListBox>(listBoxItem);
            ListBoxItemsBoundingBox = GetListBoxItemsBoundingBox(nestedListBox);
        }

        /// <summary>
        /// Union of every node's Bounds in the list box, starting from the all-zero rectangle, so
        /// the result always includes the origin and its Width and Height reach the farthest right
        /// and bottom edges. Example: nodes at (50,40,100,60) and (200,150,80,50) give
        /// (0,0,280,200). Items that are not node view models are skipped; a null or empty list box
        /// gives (0,0,0,0).
        /// </summary>
        public static Rect GetListBoxItemsBoundingBox(ListBox listBox)
        {
            Rect surfaceItemsBoundingBox = new Rect();

            if (listBox != null)
            {
                foreach (var item in listBox.Items)
                {
                    GraphNodeViewModel<IDataflowItem> graphNodeViewModel = item as GraphNodeViewModel<IDataflowItem>;
                    if (graphNodeViewModel != null)
                    {
                        surfaceItemsBoundingBox.Union(graphNodeViewModel.Bounds);
                    }
                }
            }

            return surfaceItemsBoundingBox;
        }

        /// <summary>
        /// Resizes one node by a drag step along each axis chosen by the alignments, then
        /// propagates the new size upward. A positive change means the mouse moved right or down,
        /// so it grows a Bottom or Right edge and shrinks a Top or Left edge. Each shrink is capped
        /// so the size stays at least MinHeight or MinWidth. Afterwards the root surface is
        /// resized, or the enclosing container grows to fit.
        /// </summary>
        private void ResizeListBoxItem(ListBoxItem listBoxItem, VerticalAlignment verticalAlignment, HorizontalAlignment horizontalAlignment, double verticalChange, double horizontalChange)
        {
            double verticalHeightDifference;
            double horizontalWidthDifference;
            double compareHeight = 0.0;

            // These hold the sign of the raw change, not whether the node grows; for Top and Left
            // a positive change shrinks the node, which is why those cases test the flags the
            // opposite way.
            bool increasingVerticalHeight = verticalChange > 0;
            bool increasingHorizontalWidth = horizontalChange > 0;

            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = listBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;
            if (graphNodeViewModel == null)
            {
                return;
            }

            // Set vertical height.
            switch (verticalAlignment)
            {
                case VerticalAlignment.Bottom:
                {
                    // Example: ActualHeight 100, MinHeight 80. Dragging down by 10 gives min(-10,
                    // 20) = -10 and a new height of 110; dragging up by 30 gives min(30, 20) = 20
                    // and a new height of 80.
                    verticalHeightDifference = Math.Min(-verticalChange, listBoxItem.ActualHeight - listBoxItem.MinHeight);
                    double newHeight = listBoxItem.ActualHeight - verticalHeightDifference;
                    double boundaryHeight;

                    // Ensure that the height is as large as the sum of the contained items, or as small as an element can be.
                    if (graphNodeViewModel.IsContainer)
                    {
                        // Ensure that increasing the height resizes dataflow surface element too.
                        Rect listBoxItemsBounds = ListBoxItemsBoundingBox;
                        // The snapshot from ThumbDragStarted, padded, is the height the
                        // container's content needs. When shrinking, the inner surface's current
                        // ActualHeight must still exceed it, so the container stops shrinking once
                        // its inner surface is no taller than its content.
                        boundaryHeight = listBoxItemsBounds.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;
                        if (!increasingVerticalHeight)
                        {
                            DataflowSurface dataflowSurface = WpfHelper.GetVisualChild<DataflowSurface>(listBoxItem);
                            if (dataflowSurface != null)
                            {
                                compareHeight = dataflowSurface.ActualHeight;
                            }
                        }
                    }
                    else
                    {
                        // Ensure that node is not resized smaller than it's minimum height.
                        boundaryHeight = GraphTemplateSelector.LayoutConstants.MinimumNodeHeight;

                        if (!increasingVerticalHeight)
                        {
                            // A plain node shrinks only while the new height stays above
                            // MinimumNodeHeight.
                            compareHeight = newHeight;
                        }
                    }

                    // Growth is always applied. Shrinking needs compareHeight above
                    // boundaryHeight, and compareHeight stays 0, blocking it, for a container with
                    // no inner surface.
                    if (increasingVerticalHeight || compareHeight > boundaryHeight)
                    {
                        listBoxItem.SetCurrentValue(HeightProperty, newHeight);
                    }
                }
                break;

                case VerticalAlignment.Top:
                {
                    // Mirrors the bottom case with the sign kept: a positive change moves the top
                    // edge down and shrinks the node by at most ActualHeight - MinHeight.
                    verticalHeightDifference = Math.Min(verticalChange, listBoxItem.ActualHeight - listBoxItem.MinHeight);
                    // Ensure that increasing the height resizes dataflow surface element too.
                    double newHeight = listBoxItem.ActualHeight - verticalHeightDifference;
                    double boundaryHeight;

                    // Ensure that the height is as large as the sum of the contained items, or as small as an element can be.
                    if (graphNodeViewModel.IsContainer)
                    {
                        Rect listBoxItemsBounds = ListBoxItemsBoundingBox;
                        boundaryHeight = listBoxItemsBounds.Height + GraphTemplateSelector.LayoutConstants.ExpandedListBoxItemBoundsHeightPadding;
                        if (increasingVerticalHeight)
                        {
                            DataflowSurface dataflowSurface = WpfHelper.GetVisualChild<DataflowSurface>(listBoxItem);
                            if (dataflowSurface != null)
                            {
                                compareHeight = dataflowSurface.ActualHeight;
                            }
                        }
                    }
                    else
                    {
                        // Ensure that node is not resized smaller than it's minimum height.
                        boundaryHeight = GraphTemplateSelector.LayoutConstants.MinimumNodeHeight;
                        if (increasingVerticalHeight)
                        {
                            compareHeight = newHeight;
                        }
                    }

                    // Here the flag means shrinking, so the test is the reverse of the bottom
                    // case: moving the top up always applies, moving it down needs the limit
                    // check.
                    if (!increasingVerticalHeight || compareHeight > boundaryHeight)
                    {
                        listBoxItem.SetCurrentValue(HeightProperty, newHeight);
                        // Moving the top by the same difference keeps the bottom edge fixed. For
                        // example, with top 40 and a difference of -10, the node grows by 10 and
                        // its top becomes 30. Like the height, the top keeps its binding, so the
                        // node view model and its anchors follow.
                        listBoxItem.SetCurrentValue(Canvas.TopProperty, Canvas.GetTop(listBoxItem) + verticalHeightDifference);
                    }
                }
                break;
            }

            // Set horizontal width.
            switch (horizontalAlignment)
            {
                // Left edge: a positive change shrinks the node and moves Canvas.Left by the same
                // amount so the right edge stays put. Example: Left 60, Width 200 and a change of
                // 15 give Width 185 and Left 75. Unlike the height cases, containers and plain
                // nodes share one limit, the snapshot width plus border thickness and padding.
                case HorizontalAlignment.Left:
                {
                    horizontalWidthDifference = Math.Min(horizontalChange, listBoxItem.ActualWidth - listBoxItem.MinWidth);
                    double newWidth = listBoxItem.ActualWidth - horizontalWidthDifference;

                    // Ensure that width is as large as the sum of the contained items, or as small as an element can be.
                    Rect listBoxItemsBounds = ListBoxItemsBoundingBox;
                    // For an item with no inner list box the snapshot is the all-zero rectangle,
                    // so the limit is just the border thickness plus padding.
                    double boundaryWidth = listBoxItemsBounds.Width + GetVerticalBorderThickness(listBoxItem) + GraphTemplateSelector.LayoutConstants.ResizedListBoxItemWidthPadding;

                    // If not increasing width, ensure it doesn't resize below the boundary.
                    if (!increasingHorizontalWidth || newWidth > boundaryWidth)
                    {
                        listBoxItem.SetCurrentValue(WidthProperty, newWidth);

                        listBoxItem.SetCurrentValue(Canvas.LeftProperty, Canvas.GetLeft(listBoxItem) + horizontalWidthDifference);
                    }
                }
                break;

                case HorizontalAlignment.Right:
                {
                    // Right edge mirrors the bottom case: a positive change grows the node, and a
                    // shrink is applied only while the new width stays above the limit.
                    horizontalWidthDifference = Math.Min(-horizontalChange, listBoxItem.ActualWidth - listBoxItem.MinWidth);
                    double newWidth = listBoxItem.ActualWidth - horizontalWidthDifference;

                    // Ensure that width is as large as the sum of the contained items, or as small as an element can be.
                    Rect listBoxItemsBounds = ListBoxItemsBoundingBox;
                    double boundaryWidth = listBoxItemsBounds.Width + GetVerticalBorderThickness(listBoxItem) + GraphTemplateSelector.LayoutConstants.ResizedListBoxItemWidthPadding;

                    // If not increasing width, ensure it doesn't resize below the boundary.
                    if (increasingHorizontalWidth || newWidth > boundaryWidth)
                    {
                        listBoxItem.SetCurrentValue(WidthProperty, newWidth);
                    }
                }
                break;
            }

            // Update size of root surface element.
            if (IsRootDataflowSurface(this))
            {
                // A node on the root surface resizes the surface itself; the check uses this
                // surface, so a nested surface takes the other branch.
                UpdateRootSurfaceSize(this, listBoxItem);
            }
            else
            {
                // The item's rectangle in its parent canvas, built from the Width and Height just
                // set.
                Rect surfaceItemBounds = new Rect(Canvas.GetLeft(listBoxItem), Canvas.GetTop(listBoxItem), listBoxItem.Width, listBoxItem.Height);
                ListBox parentListBox = WpfHelper.GetVisualTreeAncestor<ListBox>(listBoxItem);

                if (parentListBox != null)
                {
                    // Inside a container node the container grows to fit, which in turn comes back
                    // here for the next level up; the top list box, with no ListBoxItem above it,
                    // resizes its root surface instead.
                    if (WpfHelper.GetVisualTreeAncestor<ListBoxItem>(parentListBox) != null)
                    {
                        ExpandListBoxToBounds(parentListBox, surfaceItemBounds);
                    }
                    else
                    {
                        DataflowSurface rootDataflowSurface = WpfHelper.GetVisualTreeAncestor<DataflowSurface>(parentListBox);
                        UpdateRootSurfaceSize(rootDataflowSurface, listBoxItem);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only node or edge view models; any other data, null included, leaves the
        /// selection unchanged. The old edge's related nodes are deselected first,
        /// SelectedNodeChanging fires while SelectedGraphItem still holds the old item, and then
        /// the new item is stored and, for an edge, its related nodes are selected.
        /// </summary>
        public void SelectedItemChanged(object data)
        {
            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = data as GraphNodeViewModel<IDataflowItem>;
            GraphEdgeViewModel<IDataflowItem> graphEdgeViewModel = data as GraphEdgeViewModel<IDataflowItem>;

            if (graphNodeViewModel != null || graphEdgeViewModel != null)
            {
                GraphEdgeViewModel<IDataflowItem> oldGraphEdgeViewModel = SelectedGraphItem as GraphEdgeViewModel<IDataflowItem>;
                if (oldGraphEdgeViewModel != null)
                {
                    oldGraphEdgeViewModel.SelectRelatedNodes(false);
                }

                OnSelectedNodeChanging();

                SetCurrentValue(SelectedGraphItemProperty, data);

                if (graphEdgeViewModel != null)
                {
                    graphEdgeViewModel.SelectRelatedNodes(true);
                }
            }
        }

        /// <summary>
        /// Raised just before SelectedGraphItem changes, so handlers can still read the previous
        /// selection.
        /// </summary>
        public event EventHandler SelectedNodeChanging;

        protected void OnSelectedNodeChanging()
        {
            if (SelectedNodeChanging != null)
            {
                SelectedNodeChanging(this, new EventArgs());
            }
        }

        #endregion

        #region Anchoring Methods

        /// <summary>
        /// Predicate that determines whether the target and source list box items share a parent graph with one another.
        /// </summary>
        /// <param name="targetListBoxItem">Frame of the drop target.</param>
        /// <param name="graphEdgeSourceAnchorViewModel">ViewModel of the source AnchorItem.</param>
        /// <returns>True if both nodes are distinct and have the same parent graph.</returns>
        private static bool AreTargetAndSourceListBoxItemsSiblings(ListBoxItem targetListBoxItem, GraphEdgeSourceAnchorViewModel graphEdgeSourceAnchorViewModel)
        {
            // Siblings here means two different nodes with the same ParentGraph. A null source
            // anchor or a target item without a node view model gives false, so a drop on the
            // source node itself or on a node of another graph never makes an edge.
            GraphNodeViewModel<IDataflowItem> targetGraphNodeViewModel = targetListBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;
            return targetGraphNodeViewModel != null && graphEdgeSourceAnchorViewModel != null
                   && targetGraphNodeViewModel != graphEdgeSourceAnchorViewModel.GraphNodeViewModel
                   && targetGraphNodeViewModel.ParentGraph == graphEdgeSourceAnchorViewModel.GraphNodeViewModel.ParentGraph;
        }

        /// <summary>
        /// Point hit test over the list box used while dragging. The filter stops the walk at the
        /// first list box item whose node is a sibling of the source, and the result tells whether
        /// hitListBoxItem holds an item when the walk ends.
        /// </summary>
        private bool IsMouseOverSiblingNode(GraphEdgeSourceAnchorViewModel graphEdgeSourceAnchorViewModel, Point mousePosition)
        {
            ListBoxItem hitListBoxItem = null;

            var hitTestParameters = new PointHitTestParameters(mousePosition);
            VisualTreeHelper.HitTest(listBox,
                delegate(DependencyObject obj)
                {
                    hitListBoxItem = obj as ListBoxItem;
                    if (hitListBoxItem != null &&
                        AreTargetAndSourceListBoxItemsSiblings(hitListBoxItem, graphEdgeSourceAnchorViewModel))
                    {
                        return HitTestFilterBehavior.Stop;
                    }

                    return HitTestFilterBehavior.Continue;
                },
                e =>
                HitTestResultBehavior.Continue,
                hitTestParameters);

            return (hitListBoxItem != null);
        }

        /// <summary>
        /// Starts a new edge from a source anchor: captures the mouse, places both ends of the
        /// direction line at the mouse in list box coordinates so it starts with zero length, and
        /// records the anchor's view model. Returns false when capture fails or no mouse position
        /// is available.
        /// </summary>
        public bool OnSourceAnchorGridMouseLeftButtonDown(Grid sourceAnchorGrid)
        {
            if (sourceAnchorGrid != null)
            {
                if (sourceAnchorGrid.CaptureMouse())
                {
                    Point? mousePosition = WpfHelper.GetMousePosition(listBox);

                    if (mousePosition != null)
                    {
                        directionLine.X1 = mousePosition.Value.X;
                        directionLine.Y1 = mousePosition.Value.Y;

                        directionLine.X2 = mousePosition.Value.X;
                        directionLine.Y2 = mousePosition.Value.Y;

                        _graphEdgeSourceAnchorViewModel = sourceAnchorGrid.DataContext as GraphEdgeSourceAnchorViewModel;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// While an anchor grid holds the mouse, moves the line's free end after it and scrolls
        /// toward that end; over a sibling node the end stays where it was. Returns true whenever
        /// the grid holds capture, even without a mouse position.
        /// </summary>
        public bool OnAnchorGridMouseMove(Grid anchorGrid)
        {
            if (anchorGrid != null)
            {
                if (anchorGrid.IsMouseCaptured)
                {
                    Point? mousePosition = WpfHelper.GetMousePosition(listBox);
                    if (mousePosition != null)
                    {
                        GraphEdgeSourceAnchorViewModel graphEdgeSourceAnchorViewModel = anchorGrid.DataContext as GraphEdgeSourceAnchorViewModel;

                        // If hovering over sibling item, dont update direction line endpoint to follow mouse.
                        if (graphEdgeSourceAnchorViewModel != null)
                        {
                            if (!IsMouseOverSiblingNode(graphEdgeSourceAnchorViewModel, mousePosition.Value))
                            {
                                UpdateDirectionLineEndpoint(mousePosition.Value);
                                ScrollToDirectionLineEndpoint();
                            }
                        }
                        else
                        {
                            UpdateDirectionLineEndpoint(mousePosition.Value);
                            ScrollToDirectionLineEndpoint();
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        public bool OnSourceAnchorGridMouseUp(Grid sourceAnchorGrid)
        {
            return OnAnchorMouseUp(sourceAnchorGrid);
        }

        /// <summary>
        /// Starts moving an existing edge by its sink end: the edge is looked up in the parent
        /// graph's Edges by its SinkAnchor, and the line starts at the mouse. With no edge on the
        /// anchor, or no mouse position, it returns false.
        /// </summary>
        public bool OnSinkAnchorGridMouseLeftButtonDown(Grid sinkAnchorGrid)
        {
            if (sinkAnchorGrid != null)
            {
                if (sinkAnchorGrid.CaptureMouse())
                {
                    // If there is a GraphEdgeViewModel present, move the GraphEdgeViewModel.
                    GraphEdgeSinkAnchorViewModel sinkAnchorViewModel = sinkAnchorGrid.DataContext as GraphEdgeSinkAnchorViewModel;
                    if (sinkAnchorViewModel != null)
                    {
                        _graphEdgeViewModelBeingMoved = sinkAnchorViewModel.GraphNodeViewModel.ParentGraph.Edges.FirstOrDefault(item => item.SinkAnchor == sinkAnchorViewModel.GraphEdgeSinkAnchor);
                        if (_graphEdgeViewModelBeingMoved != null)
                        {
                            Point? mousePosition = WpfHelper.GetMousePosition(listBox);
                            if (mousePosition != null)
                            {
                                // Set start of the direction line to be the mouse.
                                directionLine.X1 = mousePosition.Value.X;
                                directionLine.Y1 = mousePosition.Value.Y;

                                // The moved edge keeps its source, so the release joins the edge's
                                // source anchor to the sink anchor it is dropped on.
                                _graphEdgeSourceAnchorViewModel = _graphEdgeViewModelBeingMoved.SourceAnchorViewModel;

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool OnSinkAnchorGridMouseUp(Grid sinkAnchorGrid)
        {
            return OnAnchorMouseUp(sinkAnchorGrid);
        }

        /// <summary>
        /// Finishes either kind of anchor drag. After releasing capture it hit-tests the list box
        /// at the mouse and acts on the first sibling node met: a single-input node has its
        /// connected edge replaced or gets a new one, a node whose view model limits inputs gets an
        /// edge on the anchor chosen by mouse side, and any other node gets an edge on its first
        /// free sink anchor. The direction line and both drag fields are reset on every call,
        /// whatever the outcome.
        /// </summary>
        private bool OnAnchorMouseUp(Grid anchorGrid)
        {
            Point? mousePosition;
            bool anchorMouseUp = false;
            if (anchorGrid != null)
            {
                if (anchorGrid.IsMouseCaptured)
                {
                    anchorGrid.ReleaseMouseCapture();

                    mousePosition = WpfHelper.GetMousePosition(listBox);
                    if (mousePosition != null)
                    {
                        // Find out which dataflow diagram node we are hiting.
                        var hitTestParameters = new PointHitTestParameters(mousePosition.Value);
                        VisualTreeHelper.HitTest(listBox,
                            delegate(DependencyObject obj)
                            {
                                ListBoxItem hitListBoxItem = obj as ListBoxItem;
                                if (hitListBoxItem != null)
                                {
                                    GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel = hitListBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;

                                    // Ensure dragging onto a sibling.
                                    if (hitGraphNodeViewModel != null && AreTargetAndSourceListBoxItemsSiblings(hitListBoxItem, _graphEdgeSourceAnchorViewModel as GraphEdgeSourceAnchorViewModel))
                                    {
                                        // A single input node gets its existing connection replaced, or a new one if it has none.
                                        if (hitGraphNodeViewModel.FrameworkItem is AstSingleInTransformationNode)
                                        {
                                            GraphEdgeSinkAnchorViewModel connectedSinkAnchorViewModel = hitGraphNodeViewModel.EdgeSinkAnchors.FirstOrDefault(item => item.GraphEdgeViewModel != null);

                                            if (connectedSinkAnchorViewModel != null)
                                            {
                                                ReplaceEdge(hitGraphNodeViewModel, connectedSinkAnchorViewModel);
                                            }
                                            else
                                            {
                                                AddEdge(hitGraphNodeViewModel);
                                            }

                                            return HitTestFilterBehavior.Stop;
                                        }

                                        // GetTargetedSinkAnchor picks an anchor only when the
                                        // count is exactly two; for any other count it returns
                                        // null, no edge is added, and the walk still stops.
                                        ILimitedInTransformationViewModel limitedInTransformationViewModel = hitGraphNodeViewModel.FrameworkItem.PropertyChangeNotificationTarget as ILimitedInTransformationViewModel;
                                        if (limitedInTransformationViewModel != null)
                                        {
                                            int hintSinkIndex;
                                            GraphEdgeSinkAnchorViewModel targetSinkAnchor = GetTargetedSinkAnchor(hitGraphNodeViewModel, limitedInTransformationViewModel.SinkAnchorsCount, hitListBoxItem, mousePosition.Value, out hintSinkIndex);
                                            if (targetSinkAnchor != null)
                                            {
                                                AddEdge(hitGraphNodeViewModel, targetSinkAnchor, hintSinkIndex);
                                            }

                                            return HitTestFilterBehavior.Stop;
                                        }

                                        // Otherwise, add an edge as normal.
                                        AddEdge(hitGraphNodeViewModel);

                                        return HitTestFilterBehavior.Stop;
                                    }
                                }

                                return HitTestFilterBehavior.Continue;
                            },
                            e => HitTestResultBehavior.Continue,
                            hitTestParameters);
                    }

                    // True once the grid held capture, whether or not an edge was made.
                    anchorMouseUp = true;
                }
            }

            // Clear the direction line, and forget the drag.
            directionLine.Clear();
            _graphEdgeSourceAnchorViewModel = null;
            _graphEdgeViewModelBeingMoved = null;

            return anchorMouseUp;
        }

        /// <summary>
        /// Moves the line's free end to the mouse only while the mouse is left of and above the
        /// viewport's far edges, measured in content coordinates by adding the scroll offset when
        /// the content can scroll. Example: ViewportWidth 800 and HorizontalOffset 300 put the edge
        /// at 1100, so X 1050 moves the end and X 1150 leaves X2 as it was. Each axis is handled
        /// separately.
        /// </summary>
        private void UpdateDirectionLineEndpoint(Point mousePosition)
        {
            ScrollViewer scrollViewer = WpfHelper.GetVisualTreeAncestor<ScrollViewer>(this);

            if (scrollViewer == null)
            {
                return;
            }

            if (scrollViewer.ScrollableWidth > 0)
            {
                if (mousePosition.X < scrollViewer.ViewportWidth + scrollViewer.HorizontalOffset)
                {
                    directionLine.X2 = mousePosition.X;
                }
            }
            else
            {
                if (mousePosition.X < scrollViewer.ViewportWidth)
                {
                    directionLine.X2 = mousePosition.X;
                }
            }

            if (scrollViewer.ScrollableHeight > 0)
            {
                if (mousePosition.Y < scrollViewer.ViewportHeight + scrollViewer.VerticalOffset)
                {
                    directionLine.Y2 = mousePosition.Y;
                }
            }
            else
            {
                if (mousePosition.Y < scrollViewer.ViewportHeight)
                {
                    directionLine.Y2 = mousePosition.Y;
                }
            }
        }

        /// <summary>
        /// Passes the line end's position within the viewport, its content coordinate less the
        /// scroll offset, to DragOverBehavior for each axis whose extent is larger than the
        /// viewport.
        /// </summary>
        private void ScrollToDirectionLineEndpoint()
        {
            ScrollViewer scrollViewer = WpfHelper.GetVisualTreeAncestor<ScrollViewer>(this);

            if (scrollViewer == null)
            {
                return;
            }

            // Scroll horizontally.
            var extentWidthDelta = scrollViewer.ExtentWidth - scrollViewer.ViewportWidth;
            if (extentWidthDelta > 0)
            {
                double viewPortWidthXDifference = directionLine.X2 - scrollViewer.HorizontalOffset;
                DragOverBehavior.ScrollHorizontally(scrollViewer, viewPortWidthXDifference, GraphTemplateSelector.LayoutConstants);
            }


            // Scroll vertically.
            var extentHeightDelta = scrollViewer.ExtentHeight - scrollViewer.ViewportHeight;
            if (extentHeightDelta > 0)
            {
                double viewPortHeightYDifference = directionLine.Y2 - scrollViewer.VerticalOffset;
                DragOverBehavior.ScrollVertically(scrollViewer, viewPortHeightYDifference, GraphTemplateSelector.LayoutConstants);
            }
        }

        /// <summary>
        /// Chooses between exactly two sink anchors by mouse side: the anchors are ordered by
        /// Position.X and the left one is taken when the mouse lies left of the item's midline.
        /// Example: bounds with X 100 and Width 200 put the midline at 200, so a mouse X of 180
        /// gives index 0 and 250 gives index 1. The bounds come from GetBounds relative to the
        /// ScrollViewer above the item.
        /// </summary>
        private static GraphEdgeSinkAnchorViewModel GetTargetedSinkAnchor(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel, int sinkAnchorsCount, ListBoxItem hitListBoxItem, Point mousePosition, out int hintSinkIndex)
        {
            GraphEdgeSinkAnchorViewModel targetSinkAnchorViewModel = null;

            // Order the sink anchors from left to right.
            var sinkAnchors = hitGraphNodeViewModel.EdgeSinkAnchors.OrderBy(item => item.Position.X);

            // hintSinkIndex is handed on to Graph.AddEdge together with the chosen anchor.
            hintSinkIndex = 0;
            if (sinkAnchorsCount == 2)
            {
                Rect hitListBoxItemBounds = GetBounds<ScrollViewer>(hitListBoxItem);

                if (mousePosition.X < hitListBoxItemBounds.X + (hitListBoxItemBounds.Width/2))
                {
                    targetSinkAnchorViewModel = sinkAnchors.ElementAt(0);
                    hintSinkIndex = 0;
                }
                else
                {
                    targetSinkAnchorViewModel = sinkAnchors.ElementAt(1);
                    hintSinkIndex = 1;
                }
            }

            return targetSinkAnchorViewModel;
        }

        /// <summary>
        /// Connects to the node's first sink anchor that has no edge yet; when every sink anchor is
        /// taken, nothing is added.
        /// </summary>
        private void AddEdge(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel)
        {
            GraphEdgeSinkAnchorViewModel sinkAnchorViewModel = hitGraphNodeViewModel.EdgeSinkAnchors.FirstOrDefault(item => item.GraphEdgeViewModel == null);
            if (sinkAnchorViewModel != null)
            {
                AddEdge(hitGraphNodeViewModel, sinkAnchorViewModel);
            }
        }

        /// <summary>
        /// Unless a sink end is being moved, gathers the source and sink items and their anchor
        /// data, raises PreviewAddEdge, and adds the edge to the graph only if no handler cancelled
        /// it.
        /// </summary>
        private void AddEdge(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel, GraphEdgeSinkAnchorViewModel targetSinkAnchorViewModel, int hintSinkIndex = 0)
        {
            // A sink anchor being dragged moves its edge here instead of adding one.
            if (_graphEdgeViewModelBeingMoved != null)
            {
                ReplaceEdge(hitGraphNodeViewModel, targetSinkAnchorViewModel);
                return;
            }

            IDataflowItem sourceItem = _graphEdgeSourceAnchorViewModel.GraphNodeViewModel.Item;
            IDataflowItem sinkItem = hitGraphNodeViewModel.Item;
            object sourceData = _graphEdgeSourceAnchorViewModel.Item;
            object sinkData = targetSinkAnchorViewModel.GraphEdgeSinkAnchor.Item;

            if (OnPreviewAddEdge(sourceItem, sinkItem, sourceData, sinkData))
            {
                GraphViewModel.Graph.AddEdge(sourceItem, sinkItem, null, sourceData, sinkData, hintSinkIndex);
            }
        }

        /// <summary>
        /// Relocates an edge to run from the drag's source anchor to the given sink anchor: the
        /// edge being dragged if there is one, else the edge already on that anchor. Both graph
        /// nodes are found from their items, PreviewRelocateEdge is raised, and the edge moves only
        /// if it was not cancelled. An edge view model without an underlying Edge is left alone.
        /// </summary>
        private void ReplaceEdge(GraphNodeViewModel<IDataflowItem> hitGraphNodeViewModel, GraphEdgeSinkAnchorViewModel connectedSinkAnchorViewModel)
        {
            // The edge being moved, if any, is relocated; otherwise the anchor's own edge is.
            GraphEdgeViewModel<IDataflowItem> oldEdge = _graphEdgeViewModelBeingMoved ?? connectedSinkAnchorViewModel.GraphEdgeViewModel;
            if (oldEdge != null)
            {
                IDataflowItem newSourceItem = _graphEdgeSourceAnchorViewModel.GraphNodeViewModel.Item;
                IDataflowItem newSinkItem = hitGraphNodeViewModel.Item;
                object newSourceData = _graphEdgeSourceAnchorViewModel.Item;
                object newSinkData = connectedSinkAnchorViewModel.GraphEdgeSinkAnchor.Item;

                var rawOldEdge = oldEdge.Edge;
                if (rawOldEdge != null)
                {
                    GraphNode<IDataflowItem> newSourceNode = GraphViewModel.Graph.FindNode(newSourceItem);
                    GraphNode<IDataflowItem> newSinkNode = GraphViewModel.Graph.FindNode(newSinkItem);

                    if (OnPreviewRelocateEdge(rawOldEdge, newSourceNode, newSinkNode, newSourceData, newSinkData))
                    {
                        GraphViewModel.Graph.RelocateEdge(rawOldEdge, newSourceNode, newSinkNode, null, newSourceData, newSinkData);
                    }
                }
            }
        }

        #region Raising Routed Events

        /// <summary>
        /// Builds the arguments with the graph cast to DataflowGraph, which is null for any other
        /// graph type, raises them up the tree and returns true unless a handler set Cancel.
        /// </summary>
        protected bool OnPreviewAddEdge(IDataflowItem sourceItem, IDataflowItem sinkItem, object sourceData, object sinkData)
        {
            AddEdgeRoutedEventArgs args = new AddEdgeRoutedEventArgs(PreviewAddEdgeEvent, GraphViewModel.Graph as DataflowGraph, sourceItem, sinkItem, sourceData, sinkData);
            RaiseEvent(args);

            return !args.Cancel;
        }

        /// <summary>
        /// Same pattern for relocation: the old edge, the new nodes and the anchor data go into the
        /// arguments, and the result is false only when a handler cancelled.
        /// </summary>
        protected bool OnPreviewRelocateEdge(GraphEdge<IDataflowItem> oldEdge, GraphNode<IDataflowItem> newSourceNode, GraphNode<IDataflowItem> newSinkNode, object newSourceData, object newSinkData)
        {
            RelocateEdgeRoutedEventArgs routedEventArgs = new RelocateEdgeRoutedEventArgs(PreviewRelocateEdgeEvent, GraphViewModel.Graph as DataflowGraph, oldEdge, newSourceNode, newSinkNode, newSourceData, newSinkData);
            RaiseEvent(routedEventArgs);

            return !routedEventArgs.Cancel;
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// After an auto layout moves nodes, the surface is resized from the bounds of all its
        /// items; UpdateRootSurfaceSize does nothing on a nested surface.
        /// </summary>
        private void OnAutoLayoutExecuted(object sender, GraphViewModelAutoLayoutExecutedEventArgs graphViewModelAutoLayoutExecutedEventArgs)
        {
            UpdateRootSurfaceSize();
        }

        #endregion
    }
}
