using System.Windows;
using System.Windows.Controls;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for dropping a new item type or a dragged node onto a
    /// DataflowSurface, and for scrolling an item into view.
    /// </summary>
    public static class DropBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DropBehavior),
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
            DataflowSurface dataflowSurface = obj as DataflowSurface;

            if (dataflowSurface == null)
            {
                return;
            }

            if (e.NewValue is bool == false)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                dataflowSurface.Drop += OnDrop;
            }
            else
            {
                dataflowSurface.Drop -= OnDrop;
            }
        }

        /// <summary>
        /// Adds the dropped item type, or moves the dropped node, at the pointer and selects the new
        /// node. Drop bubbles, so the innermost surface under the pointer answers and the surfaces
        /// around it see the event handled.
        /// </summary>
        private static void OnDrop(object sender, DragEventArgs e)
        {
            DataflowSurface dataflowSurface = (DataflowSurface)sender;

            GraphNodeViewModel<IDataflowItem> newGraphNodeViewModel;
            dataflowSurface.GraphViewModel.DropDataObject(e.Data, true, dataflowSurface.Container,
                e.GetPosition(dataflowSurface.listBox), out newGraphNodeViewModel);

            dataflowSurface.SelectedItemChanged(newGraphNodeViewModel);
            e.Handled = true;
        }

        /// <summary>
        /// Scrolls as little as brings the item's bounds, with the padding kept right of and below
        /// items, into view. Where both can't be seen, the left and top edges win.
        /// </summary>
        public static void ScrollToItem(ScrollViewer scrollViewer, Rect itemBounds, LayoutConstants layoutConstants)
        {
            if (scrollViewer == null)
            {
                return;
            }

            scrollViewer.ScrollToHorizontalOffset(GetOffsetShowing(scrollViewer.HorizontalOffset, scrollViewer.ViewportWidth,
                itemBounds.Left, itemBounds.Right + layoutConstants.ExpandedListBoxItemBoundsWidthPadding));
            scrollViewer.ScrollToVerticalOffset(GetOffsetShowing(scrollViewer.VerticalOffset, scrollViewer.ViewportHeight,
                itemBounds.Top, itemBounds.Bottom + layoutConstants.ExpandedListBoxItemBoundsHeightPadding));
        }

        /// <summary>
        /// Scrolls as little as keeps the edges that lead a moving item in view: the bottom edge,
        /// with its padding, while it moves down, else the top edge, and likewise across.
        /// </summary>
        public static void ScrollToMovingItem(ScrollViewer scrollViewer, Rect bounds, bool movingDown, bool movingRight, LayoutConstants layoutConstants)
        {
            if (scrollViewer == null)
            {
                return;
            }

            double leadingX = movingRight ? bounds.Right + layoutConstants.ExpandedListBoxItemBoundsWidthPadding : bounds.Left;
            double leadingY = movingDown ? bounds.Bottom + layoutConstants.ExpandedListBoxItemBoundsHeightPadding : bounds.Top;

            scrollViewer.ScrollToHorizontalOffset(GetOffsetShowing(scrollViewer.HorizontalOffset, scrollViewer.ViewportWidth, leadingX, leadingX));
            scrollViewer.ScrollToVerticalOffset(GetOffsetShowing(scrollViewer.VerticalOffset, scrollViewer.ViewportHeight, leadingY, leadingY));
        }

        /// <summary>
        /// The offset nearest the current one whose viewport holds start to end, or start where the
        /// span is longer than the viewport.
        /// </summary>
        private static double GetOffsetShowing(double offset, double viewportLength, double start, double end)
        {
            if (end > offset + viewportLength)
            {
                offset = end - viewportLength;
            }

            if (start < offset)
            {
                offset = start;
            }

            return offset;
        }
    }
}
