using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Windows.Controls.ViewModel;

namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// Base class for items within the model graph containing common properties and methods.  
    /// </summary>
    public abstract class GraphItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the corresponding <see cref="FrameworkItem"/>.
        /// </summary>
        public abstract IFrameworkItem FrameworkItem { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="GraphItemViewModel"/> class.
        /// </summary>
        /// <param name="treeParent">The parent view model.</param>
        protected GraphItemViewModel(ViewModelBase treeParent)
            :base(treeParent)
        {
           
        }
    }
}
