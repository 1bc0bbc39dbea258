/*
 * Lets the user drag a node's ListBoxItem across the DataflowSurface canvas. The move begins in
 * SelectedItemChangedOnMouseClickBehavior, which captures the mouse on a left press and stores
 * DragPoint, DragLeft and DragTop on the surface. While the item holds capture and DragPoint is
 * set, each mouse move here sets Canvas.Left and Canvas.Top from those stored values and grows or
 * scrolls the surface. The left-button release ends the move and hands the final position to the
 * node's view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataflowDiagramSurface.AttachedProperties;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for moving the contents of a ListBox.
    /// </summary>
    public static class MoveListBoxItemBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(MoveListBoxItemBehavior),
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

            // Only bool values switch the handlers; any other value leaves the subscriptions as
            // they are.
            if (e.NewValue is bool == false)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                listBoxItem.PreviewMouseDown += OnPreviewMouseDown;
                listBoxItem.MouseMove += OnMouseMove;
                listBoxItem.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            }
            else
            {
                listBoxItem.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
                listBoxItem.MouseMove -= OnMouseMove;
                listBoxItem.PreviewMouseDown -= OnPreviewMouseDown;
            }
        }

        /// <summary>
        /// Records the press position as the item's MoveStartPoint, in the coordinates of its
        /// parent Panel; the move itself is computed from the surface's DragPoint instead.
        /// </summary>
        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem clickedListBoxItem = sender as ListBoxItem;

            if (clickedListBoxItem != null)
            {
                // The top left drag starting point.
                Point moveStartPoint = e.GetPosition(clickedListBoxItem.Parent as Panel);

                ListBoxItemAttachedProperties.SetMoveStartPoint(clickedListBoxItem, moveStartPoint);
            }
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;
            DataflowSurface dataflowSurface = null;

            if (listBoxItem != null)
            {
                dataflowSurface = listBoxItem.GetVisualTreeAncestor<DataflowSurface>();
            }

            if (dataflowSurface == null)
            {
                return;
            }

            // This runs on every move over an item inside a surface, captured or not. The
            // application-wide cursor becomes SizeAll over a movable item and is reset to null,
            // the default, otherwise.
            Mouse.OverrideCursor = IsListBoxItemMovable(listBoxItem) ? Cursors.SizeAll : null;

            // Only a move begun by a press that captured this item goes on. DragPoint is cleared
            // on release, so hovering alone never moves anything.
            if (dataflowSurface.DragPoint.HasValue && listBoxItem.IsMouseCaptured)
            {
                Point currentPosition = e.GetPosition(listBoxItem.Parent as Panel);

                // The delta is measured from the press point, not from the previous move, and is
                // added to the item's position at the press. Example: a press at (100,50) with the
                // item at (10,20), and the pointer now at (130,40), gives deltaX 30, deltaY -10,
                // left 40 and top 10.
                double deltaX = currentPosition.X - dataflowSurface.DragPoint.Value.X;
                double deltaY = currentPosition.Y - dataflowSurface.DragPoint.Value.Y;

                // Each axis passes when the pointer moved right or down, or when the new
                // coordinate stays above zero. Both axes must pass: with DragLeft 10 and deltaX
                // -20, left is -10, so the whole step, vertical part too, is skipped.
                double left = dataflowSurface.DragLeft + deltaX;
                double top = dataflowSurface.DragTop + deltaY;

                // Note: Cannot move ListBoxItem into negative space
                if (((deltaX >= 0 || left > 0) && (deltaY >= 0 || top > 0)))
                {
                    // Do the actual moving
                    Canvas.SetLeft(listBoxItem, left);
                    Canvas.SetTop(listBoxItem, top);

                    // Marking the event handled keeps the handlers of enclosing items, cursor
                    // update included, from running for this bubbling move.
                    e.Handled = true;

                    // The root surface grows to fit the item, and its ScrollViewer follows the
                    // item, told by the flags which way it moved. A nested surface instead brings
                    // the item into view and widens its inner ListBox to the item's bounds.
                    if (DataflowSurface.IsRootDataflowSurface(dataflowSurface))
                    {
                        dataflowSurface.UpdateRootSurfaceSize(listBoxItem, left, top);

                        ScrollViewer scrollViewer = DataflowSurface.GetRootScrollViewer(dataflowSurface);
                        Rect movingItemBounds = new Rect(left, top, listBoxItem.ActualWidth, listBoxItem.ActualHeight);

                        DropBehavior.ScrollToMovingItem(scrollViewer, movingItemBounds, deltaY >= 0, deltaX >= 0,
                            dataflowSurface.GraphTemplateSelector.LayoutConstants);
                    }
                    else
                    {
                        listBoxItem.BringIntoView();

                        Rect bounds = new Rect(left, top, listBoxItem.ActualWidth, listBoxItem.ActualHeight);
                        dataflowSurface.ExpandListBoxToBounds(dataflowSurface.listBox, bounds);
                    }

                    dataflowSurface.EvaluateObfuscationAndImpersonation(listBoxItem);
                    ListBoxItemAttachedProperties.SetMoveStartPoint(listBoxItem, currentPosition);
                }
            }
        }

        /// <summary>
        /// Ends a move on release. Only the item that the press captured acts, so the outer items
        /// that the preview also passes through are skipped.
        /// </summary>
        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;

            if (listBoxItem == null || !listBoxItem.IsMouseCaptured)
            {
                return;
            }

            // DragPoint is cleared right after capture is released, so later moves stop
            // positioning the item.
            listBoxItem.ReleaseMouseCapture();

            DataflowSurface dataflowSurface = listBoxItem.GetVisualTreeAncestor<DataflowSurface>();
            if (dataflowSurface != null)
            {
                dataflowSurface.DragPoint = null;
            }

            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = listBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;
            if (graphNodeViewModel != null)
            {
                // The view model takes the position that the move left on the item, so its anchors
                // and edges follow; clearing the local values lets the bindings lead again.
                graphNodeViewModel.Left = Canvas.GetLeft(listBoxItem);
                graphNodeViewModel.Top = Canvas.GetTop(listBoxItem);
                listBoxItem.ClearValue(Canvas.LeftProperty);
                listBoxItem.ClearValue(Canvas.TopProperty);
            }
        }

        /// <summary>
        /// Movable means that DragBehavior allows the item to be manipulated and that the pointer
        /// is not over its drag-drop grip. A press on the grip therefore starts no move and shows
        /// no SizeAll cursor.
        /// </summary>
        public static bool IsListBoxItemMovable(ListBoxItem listBoxItem)
        {
            return DragBehavior.CanListBoxItemBeManipulated(listBoxItem) && !DragBehavior.IsMouseOverDragDropGrip(listBoxItem);
        }
    }
}
