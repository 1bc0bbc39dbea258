namespace DataflowDiagramSurface
{
    /// <summary>
    /// Event Handler delegate for Edge Routed Events that are raised when adding an Edge to the DataflowSurface.
    /// </summary>
    public delegate void AddEdgeRoutedEventHandler(object sender, AddEdgeRoutedEventArgs args);
}
