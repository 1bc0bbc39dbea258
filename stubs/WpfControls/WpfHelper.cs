// Stand-in for the tree helpers of the host's WPF control library (Ixvatro.Windows.Controls),
// which is not here.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ixvatro.Windows.Controls
{
    public static class WpfHelper
    {
        /// <summary>
        /// Gets the nearest ancestor of type T, never the element itself; null for null. An element
        /// that is not a visual, such as a Run, is followed up the logical tree.
        /// </summary>
        public static T GetVisualTreeAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = GetParent(element);

            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }

            return parent as T;
        }

        /// <summary>
        /// Gets the nearest descendant of type T, breadth first; null when there is none.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.GetVisualTreeDescendants<T>().FirstOrDefault();
        }

        /// <summary>
        /// Gets all descendants of type T, breadth first.
        /// </summary>
        public static IEnumerable<T> GetVisualTreeDescendants<T>(this DependencyObject element) where T : DependencyObject
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            if (element != null)
            {
                queue.Enqueue(element);
            }

            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    T match = child as T;

                    if (match != null)
                    {
                        yield return match;
                    }

                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Gets the mouse position relative to the visual; null when the visual is not on screen.
        /// </summary>
        public static Point? GetMousePosition(Visual visual)
        {
            IInputElement inputElement = visual as IInputElement;

            if (inputElement == null || PresentationSource.FromVisual(visual) == null)
            {
                return null;
            }

            return Mouse.GetPosition(inputElement);
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            return element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }
    }
}
