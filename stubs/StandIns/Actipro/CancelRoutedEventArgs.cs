// Stand-in for ActiproSoftware.Windows.CancelRoutedEventArgs from the vendor's WPF library,
// which no registry here serves: routed event data that a handler can cancel.
using System.Windows;

namespace ActiproSoftware.Windows
{
    /// <summary>
    /// Routed event data with a Cancel flag for the raiser to read after the event has run.
    /// </summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets whether a handler cancels the action that the event announces.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
