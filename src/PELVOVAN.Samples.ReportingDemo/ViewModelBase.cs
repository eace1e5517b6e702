using System.ComponentModel;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Serves as a base class for all models and provide updates via the INotifyProperty model.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Provides updates via banding to the UI when bound properties are modified.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies that a particular property has changed and updates any relevant
        /// UI elements via data-binding
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property that has just been modified
        /// </param>
        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised. OnPropertyChanged and Notify do the same
            // thing; one is public and the other is for subclasses.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Changes the property value only if the new value is different
        /// from the old value.
        /// </summary>
        /// <typeparam name="T">The type of the property's value</typeparam>
        /// <param name="propertyValue">The property to modify</param>
        /// <param name="value">The new value to set</param>
        /// <param name="propertyNames">
        /// The names of the properties affected by this change. 
        /// For example, if the Family name changes, the Name property changes 
        /// as well.
        /// </param>
        /// <returns>True if the value has changed, false otherwise</returns>
        protected bool SetProperty<T>(ref T propertyValue, T value,
                                      params string[] propertyNames)
        {
            // object.Equals treats two nulls as equal and otherwise calls the value's own Equals,
            // so an unchanged value raises nothing and returns false.
            if (!object.Equals(propertyValue, value))
            {
                // The field is set before any event, so handlers that read the property already
                // see the new value.
                propertyValue = value;
                // Only the names passed in are raised. With none, the field changes without
                // notice, so include the property's own name.
                foreach (string notification in propertyNames)
                    Notify(notification);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Notifies that a particular property has changed and updates any relevant
        /// UI elements via data-binding
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property that has just been modified
        /// </param>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
