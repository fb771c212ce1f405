using System.ComponentModel;

namespace JSFFileViewer
{
    /// <summary>
    /// Base class of the view models: notifies the views of property changes
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise PropertyChanged for the named property
        /// </summary>
        /// <param name="aPropertyName">Name of the property that changed</param>
        protected void OnPropertyChanged(string aPropertyName)
        {
            // The ?. reads the event once, so nothing is raised when there are no subscribers, and
            // a handler removed meanwhile cannot cause a NullReferenceException.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(aPropertyName));
        }
    }
}
