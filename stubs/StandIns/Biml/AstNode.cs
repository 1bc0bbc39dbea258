// Stand-in for the base of the host's Biml item classes (Ixvatro.Languages.Biml), which is not here.
using System.ComponentModel;
using Ixvatro.Flow.AST;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// A named item of a flow, held by its parent item.
    /// </summary>
    public abstract class AstNode : IFrameworkItem, IDataflowItem, INamedNode, IReferenceableItem
    {
        private string _name;
        private object _propertyChangeNotificationTarget;

        protected AstNode(IFrameworkItem parentItem)
        {
            ParentItem = parentItem;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the item that holds this one.
        /// </summary>
        public IFrameworkItem ParentItem { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                ForceNotifyPropertyChanged("Name");
            }
        }

        public object PropertyChangeNotificationTarget
        {
            get { return _propertyChangeNotificationTarget; }
            set
            {
                _propertyChangeNotificationTarget = value;
                ForceNotifyPropertyChanged("PropertyChangeNotificationTarget");
            }
        }

        public void ForceNotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
