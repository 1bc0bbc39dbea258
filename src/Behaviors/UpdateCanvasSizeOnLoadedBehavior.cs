/*
 * Makes a DataflowSurface recompute its size whenever it raises Loaded, by attaching a Loaded
 * handler when IsEnabled turns true and detaching it when IsEnabled turns false.
 */
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for allowing the DataflowSurface to automatically change its size.
    /// </summary>
    public static class UpdateCanvasSizeOnLoadedBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(UpdateCanvasSizeOnLoadedBehavior),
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
            // Only a DataflowSurface takes part; on any other element the value is stored but
            // wires nothing.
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
                dataflowSurface.Loaded += OnLoaded;
            }
            else
            {
                dataflowSurface.Loaded -= OnLoaded;
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            DataflowSurface dataflowSurface = sender as DataflowSurface;

            if (dataflowSurface != null)
            {
                // Loaded can be raised again each time the surface re-enters the visual tree, and
                // each time this recomputes the size with the overload of UpdateRootSurfaceSize
                // that takes no arguments.
                dataflowSurface.UpdateRootSurfaceSize();
            }
        }
    }
}
