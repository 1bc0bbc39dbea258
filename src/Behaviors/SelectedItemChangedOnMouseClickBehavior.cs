/*
 * Selects what a left press lands on in a DataflowSurface and, for a movable node, begins the move
 * that MoveListBoxItemBehavior carries out. The handler is registered for handled events too, so
 * it runs even after something inside the item has handled the press. The item's DataContext picks
 * the case. A node is selected and captures the mouse while the surface records DragPoint,
 * DragLeft and DragTop. An edge is selected only when one of its Paths is under the pointer, and a
 * source anchor selects the edge it belongs to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for changing the selected DataflowSurface item.
    /// </summary>
    public static class SelectedItemChangedOnMouseClickBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SelectedItemChangedOnMouseClickBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem listBoxItem = obj as ListBoxItem;

            if (listBoxItem == null)
            {
                return;
            }

            if (e.NewValue is bool == false)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // Passing true for handledEventsToo lets the handler see presses that elements
                // inside the item have already marked handled.
                listBoxItem.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
            }
            else
            {
                // RemoveHandler matches on the target method, so this new delegate removes the one
                // added above.
                listBoxItem.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown));
            }
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In nested surfaces the bubbling press reaches every enclosing item. Comparing the
            // sender with the innermost ListBoxItem around the original source lets only that item
            // act.
            ListBoxItem originalListBoxItem = (e.OriginalSource as DependencyObject).GetVisualTreeAncestor<ListBoxItem>();
            ListBoxItem clickedListBoxItem = sender as ListBoxItem;

            if (clickedListBoxItem != null && (originalListBoxItem == clickedListBoxItem))
            {
                DataflowSurface dataflowSurface = clickedListBoxItem.GetVisualTreeAncestor<DataflowSurface>();

                if (dataflowSurface == null)
                {
                    return;
                }

                GraphNodeViewModel<IDataflowItem> graphNodeViewModel = clickedListBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;

                // A press that an element inside the item has captured, such as a resize thumb or
                // the expander's toggle, is left to that element.
                Visual capturedVisual = Mouse.Captured as Visual;
                bool isCapturedWithinItem = capturedVisual != null && clickedListBoxItem.IsAncestorOf(capturedVisual);

                if (graphNodeViewModel != null && MoveListBoxItemBehavior.IsListBoxItemMovable(clickedListBoxItem) && !isCapturedWithinItem)
                {
                    // Nothing is selected or recorded unless capture succeeds. Capture together
                    // with DragPoint is what each mouse move checks, and DragLeft and DragTop hold
                    // where the item sat at the press.
                    if (clickedListBoxItem.CaptureMouse())
                    {
                        dataflowSurface.SelectedItemChanged(graphNodeViewModel);
                        dataflowSurface.DragPoint = e.GetPosition(clickedListBoxItem.Parent as Panel);
                        dataflowSurface.DragLeft = Canvas.GetLeft(clickedListBoxItem);
                        dataflowSurface.DragTop = Canvas.GetTop(clickedListBoxItem);

                        // Marking the press handled stops the enclosing items from acting on it.
                        e.Handled = true;
                    }
                }

                GraphEdgeViewModel<IDataflowItem> edgeViewModel = clickedListBoxItem.DataContext as GraphEdgeViewModel<IDataflowItem>;

                if (edgeViewModel != null)
                {
                    // Note: Can't set Selected unless either the Path is clicked on or one of its anchor points is clicked
                    foreach (Path path in clickedListBoxItem.GetVisualTreeDescendants<Path>())
                    {
                        // Each Path under the pointer selects the edge again, so overlapping paths
                        // give repeated SelectedItemChanged calls for the same edge.
                        if (path != null && path.IsMouseOver)
                        {
                            dataflowSurface.SelectedItemChanged(edgeViewModel);

                            e.Handled = true;
                        }
                    }
                }

                GraphEdgeSourceAnchorViewModel graphEdgeSourceAnchorViewModel =
                    clickedListBoxItem.DataContext as GraphEdgeSourceAnchorViewModel;

                if (graphEdgeSourceAnchorViewModel != null)
                {
                    // An anchor is not selected itself; its edge is. An anchor without an edge
                    // does nothing and leaves the press unhandled.
                    edgeViewModel = graphEdgeSourceAnchorViewModel.GraphEdgeViewModel;

                    if (edgeViewModel != null)
                    {
                        dataflowSurface.SelectedItemChanged(edgeViewModel);

                        e.Handled = true;
                    }
                }
            }
        }
    }
}
