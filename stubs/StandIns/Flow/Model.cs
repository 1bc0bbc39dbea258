// Stand-in for the interfaces of the host's flow model (Ixvatro.Flow), which is not here.
using System.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// An item of the flow model.
    /// </summary>
    public interface IFrameworkItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the item that holds this one.
        /// </summary>
        IFrameworkItem ParentItem { get; }

        /// <summary>
        /// Gets or sets the host's view model of this item.
        /// </summary>
        object PropertyChangeNotificationTarget { get; set; }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        void ForceNotifyPropertyChanged(string propertyName);
    }
}

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    /// <summary>
    /// Marks what a flow graph holds.
    /// </summary>
    public interface IDataflowItem
    {
    }
}

namespace Ixvatro.Flow.AST
{
    /// <summary>
    /// Marks a node of the model that carries a generated name.
    /// </summary>
    public interface INamedNode
    {
    }

    /// <summary>
    /// An item that others refer to by its name.
    /// </summary>
    public interface IReferenceableItem
    {
        string Name { get; set; }
    }
}
