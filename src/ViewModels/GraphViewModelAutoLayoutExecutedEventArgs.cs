using System;
using System.Windows;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// Provides data for the AutoLayoutExecuted event of a graph view model.
    /// </summary>
    public class GraphViewModelAutoLayoutExecutedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of <see cref="GraphViewModelAutoLayoutExecutedEventArgs"/> class.
        /// </summary>
        /// <param name="boundingBox">The box that the laid out nodes take.</param>
        public GraphViewModelAutoLayoutExecutedEventArgs(Rect boundingBox)
        {
            BoundingBox = boundingBox;
        }

        /// <summary>
        /// Gets the box that the laid out nodes take.
        /// </summary>
        public Rect BoundingBox { get; private set; }
    }
}
