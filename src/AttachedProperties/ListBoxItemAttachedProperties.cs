/*
 * Keeps one Point per ListBoxItem, MoveStartPoint, as a WPF attached property, so the static move
 * behaviors can store pointer state on the item itself instead of in fields.
 */
using System.Windows;
using System.Windows.Controls;

namespace DataflowDiagramSurface.AttachedProperties
{
    /// <summary>
    /// Provides a set of DependencyProperties that can be set for a ListBoxItem.
    /// </summary>
    public static class ListBoxItemAttachedProperties
    {
        /// <summary>
        /// Registered without metadata, so an item that was never set reads back as the default
        /// Point (0,0).
        /// </summary>
        public static readonly DependencyProperty MoveStartPointProperty =
            DependencyProperty.RegisterAttached("MoveStartPoint", typeof(Point), typeof(ListBoxItemAttachedProperties));

        public static void SetMoveStartPoint(ListBoxItem listBoxItem, Point point)
        {
            listBoxItem.SetValue(MoveStartPointProperty, point);
        }

        public static Point GetMoveStartPoint(ListBoxItem listBoxItem)
        {
            return (Point)listBoxItem.GetValue(MoveStartPointProperty);
        }
    }
}
