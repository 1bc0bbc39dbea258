/*
 * Selects a graph node on a right press, before the item's own handlers run.
 * PreviewMouseRightButtonDown tunnels from the outermost item inward, so comparing the sender with
 * the innermost ListBoxItem around the original source keeps enclosing items in nested surfaces
 * from selecting themselves. The event is never marked handled, so the press still reaches the
 * item and its content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for changing the selected DataflowSurface item.
    /// </summary>
    public static class SelectedNodeChangedOnRightMouseClickBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SelectedNodeChangedOnRightMouseClickBehavior),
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
                listBoxItem.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            }
            else
            {
                listBoxItem.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            }
        }

        private static void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Example: a right press on a node inside a nested surface reaches the outer item
            // first. The innermost item around the source is the inner one, so the outer item
            // skips the press and the inner one selects itself.
            ListBoxItem originalListBoxItem = (e.OriginalSource as DependencyObject).GetVisualTreeAncestor<ListBoxItem>();
            ListBoxItem clickedListBoxItem = sender as ListBoxItem;

            if (clickedListBoxItem != null && (originalListBoxItem == clickedListBoxItem))
            {
                SelectDataflowSurfaceGraphNode(clickedListBoxItem);
            }
        }

        /// <summary>
        /// Public so other code can select an item's node directly. Only a GraphNodeViewModel
        /// inside a DataflowSurface gets selected; edges, anchors and items outside a surface are
        /// ignored.
        /// </summary>
        public static void SelectDataflowSurfaceGraphNode(ListBoxItem listBoxItem)
        {
            GraphNodeViewModel<IDataflowItem> graphNodeViewModel = listBoxItem.DataContext as GraphNodeViewModel<IDataflowItem>;

            if (graphNodeViewModel != null)
            {
                DataflowSurface dataflowSurface = listBoxItem.GetVisualTreeAncestor<DataflowSurface>();

                if (dataflowSurface != null)
                {
                    dataflowSurface.SelectedItemChanged(graphNodeViewModel);
                }
            }
        }
    }
}
