using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataflowDiagramSurface.ViewModels;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for dragging a DataflowSurface node by its drag-drop grip, so it
    /// can be dropped onto another surface.
    /// </summary>
    public static class DragBehavior
    {
        /// <summary>
        /// The name of the element in a node's template that starts a drag.
        /// </summary>
        private const string DragDropGripName = "DragDropGrip";

        private static ListBoxItem _pressedListBoxItem;
        private static Point _pressPoint;

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DragBehavior),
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
                listBoxItem.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                listBoxItem.MouseMove += OnMouseMove;
            }
            else
            {
                listBoxItem.MouseMove -= OnMouseMove;
                listBoxItem.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Remembers a press on a node's grip. The preview tunnels from the outermost item inward,
        /// so the innermost node whose grip is under the pointer is remembered last.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;

            if (listBoxItem != null && CanListBoxItemBeManipulated(listBoxItem) && IsMouseOverDragDropGrip(listBoxItem))
            {
                _pressedListBoxItem = listBoxItem;
                _pressPoint = e.GetPosition(listBoxItem);
            }
        }

        /// <summary>
        /// Starts the drag once the pointer has moved the system's drag distance from the press.
        /// </summary>
        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;

            if (listBoxItem == null || listBoxItem != _pressedListBoxItem)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _pressedListBoxItem = null;
                return;
            }

            Vector distance = e.GetPosition(listBoxItem) - _pressPoint;
            if (Math.Abs(distance.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(distance.Y) >= SystemParameters.MinimumVerticalDragDistance)
            {
                _pressedListBoxItem = null;
                e.Handled = true;

                // The node view model is the drag's data, found again under its type on the drop.
                DragDrop.DoDragDrop(listBoxItem, listBoxItem.DataContext, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// True when the item shows a node, which can be moved, resized and dragged.
        /// </summary>
        public static bool CanListBoxItemBeManipulated(ListBoxItem listBoxItem)
        {
            return listBoxItem.DataContext is GraphNodeViewModel<IDataflowItem>;
        }

        /// <summary>
        /// True when the element named DragDropGrip in the item's own template is under the mouse.
        /// The grips of nodes nested inside the item do not count.
        /// </summary>
        public static bool IsMouseOverDragDropGrip(ListBoxItem listBoxItem)
        {
            FrameworkElement grip = listBoxItem.GetVisualTreeDescendants<FrameworkElement>().FirstOrDefault(
                element => element.Name == DragDropGripName && element.GetVisualTreeAncestor<ListBoxItem>() == listBoxItem);

            return grip != null && grip.IsMouseOver;
        }
    }
}
