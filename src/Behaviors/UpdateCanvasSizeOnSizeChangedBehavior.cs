using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls;

namespace DataflowDiagramSurface.Behaviors
{
    /// <summary>
    /// Provides a set of Behaviors for allowing the DataflowSurface to automatically change its size.
    /// </summary>
    public static class UpdateCanvasSizeOnSizeChangedBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(UpdateCanvasSizeOnSizeChangedBehavior),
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
                // The ancestor is looked up when the property changes. If the surface is not yet
                // in a ScrollViewer, as when the property is set in markup, it is looked up again
                // once the surface is loaded.
                ScrollViewer scrollViewer = dataflowSurface.GetVisualTreeAncestor<ScrollViewer>();

                if (scrollViewer != null)
                {
                    scrollViewer.SizeChanged += OnSizeChanged;
                }
                else
                {
                    dataflowSurface.Loaded += OnLoaded;
                }
            }
            else
            {
                dataflowSurface.Loaded -= OnLoaded;

                // Detaching only works if the same ScrollViewer is still the ancestor. Otherwise
                // the old handler stays subscribed.
                ScrollViewer scrollViewer = dataflowSurface.GetVisualTreeAncestor<ScrollViewer>();

                if (scrollViewer != null)
                {
                    scrollViewer.SizeChanged -= OnSizeChanged;
                }
            }
        }

        /// <summary>
        /// Attaches the size handler once a surface that was enabled before it was placed in a
        /// ScrollViewer is loaded. Like the attach in OnIsEnabledChanged, it happens only once.
        /// </summary>
        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            DataflowSurface dataflowSurface = (DataflowSurface)sender;
            dataflowSurface.Loaded -= OnLoaded;

            ScrollViewer scrollViewer = dataflowSurface.GetVisualTreeAncestor<ScrollViewer>();

            if (scrollViewer != null)
            {
                scrollViewer.SizeChanged += OnSizeChanged;
            }
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;

            if (scrollViewer != null)
            {
                // The surface is found again from the ScrollViewer, because the handler is static
                // and holds no reference to it.
                DataflowSurface dataflowSurface = scrollViewer.GetVisualChild<DataflowSurface>();

                if (dataflowSurface != null)
                {
                    dataflowSurface.UpdateRootSurfaceSize();
                }
            }
        }
    }
}
