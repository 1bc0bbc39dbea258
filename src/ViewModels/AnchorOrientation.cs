namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// Specifies the options for available for an anchor's orientation.
    /// </summary>
    public enum AnchorOrientation
    {
        /// <summary>
        /// Disconnected comes first, so it is the default value of the enum.
        /// </summary>
        Disconnected,
        LeftFacing,
        CenterFacing,
        RightFacing
    }
}
