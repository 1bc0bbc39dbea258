// Stand-in for the view model base of the host's WPF control library (Ixvatro.Windows.Controls),
// which is not here.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace Ixvatro.Windows.Controls.ViewModel
{
    /// <summary>
    /// A view model in a tree of view models, raising PropertyChanged for its properties.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private bool _isSelected;

        protected ViewModelBase(ViewModelBase treeParent)
        {
            TreeParent = treeParent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the view model that holds this one.
        /// </summary>
        public ViewModelBase TreeParent { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Deletes what the view model shows. The base does nothing.
        /// </summary>
        /// <param name="confirm">True if the user is asked for confirmation first.</param>
        public virtual void Delete(bool confirm)
        {
        }

        public void Delete()
        {
            Delete(false);
        }

        /// <summary>
        /// Called before the view model is dropped. The base does nothing.
        /// </summary>
        public virtual void Deleting()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Listens to the source without keeping this view model alive.
        /// </summary>
        protected void AddWeakEventListener(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler)
        {
            PropertyChangedEventManager.AddHandler(source, handler, string.Empty);
        }

        /// <summary>
        /// Listens to the collection without keeping this view model alive.
        /// </summary>
        protected void AddWeakEventListener(INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> handler)
        {
            CollectionChangedEventManager.AddHandler(source, handler);
        }
    }
}
