using System.Windows;
using System.Windows.Controls;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for showing whether a drag can be dropped onto a DataflowSurface,
    /// and for scrolling while the pointer drags near the edge of the view.
    /// </summary>
    public static class DragOverBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DragOverBehavior),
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
                dataflowSurface.DragOver += OnDragOver;
            }
            else
            {
                dataflowSurface.DragOver -= OnDragOver;
            }
        }

        /// <summary>
        /// Shows the effect that a drop here would have, without dropping. DragOver bubbles, so the
        /// innermost surface under the pointer answers; it also scrolls the root scroll viewer.
        /// </summary>
        private static void OnDragOver(object sender, DragEventArgs e)
        {
            DataflowSurface dataflowSurface = (DataflowSurface)sender;

            GraphNodeViewModel<IDataflowItem> newGraphNodeViewModel;
            e.Effects = dataflowSurface.GraphViewModel.DropDataObject(e.Data, false, dataflowSurface.Container,
                e.GetPosition(dataflowSurface.listBox), out newGraphNodeViewModel);
            e.Handled = true;

            DataflowSurface rootDataflowSurface = dataflowSurface;
            while (!DataflowSurface.IsRootDataflowSurface(rootDataflowSurface))
            {
                rootDataflowSurface = rootDataflowSurface.GetVisualTreeAncestor<DataflowSurface>();
            }

            ScrollViewer scrollViewer = DataflowSurface.GetRootScrollViewer(rootDataflowSurface);
            if (scrollViewer != null)
            {
                Point position = e.GetPosition(scrollViewer);
                ScrollHorizontally(scrollViewer, position.X, rootDataflowSurface.GraphTemplateSelector.LayoutConstants);
                ScrollVertically(scrollViewer, position.Y, rootDataflowSurface.GraphTemplateSelector.LayoutConstants);
            }
        }

        /// <summary>
        /// Scrolls one step left while the position lies in the band at the viewport's left edge,
        /// and one step right while it lies in the band at its right edge.
        /// </summary>
        public static void ScrollHorizontally(ScrollViewer scrollViewer, double positionInViewport, LayoutConstants layoutConstants)
        {
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset
                + GetScrollStep(positionInViewport, scrollViewer.ViewportWidth, layoutConstants));
        }

        /// <summary>
        /// Scrolls one step up while the position lies in the band at the viewport's top edge, and
        /// one step down while it lies in the band at its bottom edge.
        /// </summary>
        public static void ScrollVertically(ScrollViewer scrollViewer, double positionInViewport, LayoutConstants layoutConstants)
        {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset
                + GetScrollStep(positionInViewport, scrollViewer.ViewportHeight, layoutConstants));
        }

        private static double GetScrollStep(double positionInViewport, double viewportLength, LayoutConstants layoutConstants)
        {
            if (positionInViewport < layoutConstants.DragScrollBandWidth)
            {
                return -layoutConstants.DragScrollStep;
            }

            if (positionInViewport > viewportLength - layoutConstants.DragScrollBandWidth)
            {
                return layoutConstants.DragScrollStep;
            }

            return 0;
        }
    }
}
