namespace DataflowDiagramSurface
{
    /// <summary>
    /// Event Handler delegate for Edge Routed Events that are raised when re-locating an Edge to the DataflowSurface.
    /// </summary>
    public delegate void RelocateEdgeRoutedEventHandler(object sender, RelocateEdgeRoutedEventArgs args);
}
