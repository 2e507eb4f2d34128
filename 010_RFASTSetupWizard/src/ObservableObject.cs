/*
 * Base class that raises INotifyPropertyChanged events so bound views refresh whenever a setter
 * calls NotifyPropertyChanged.
 */
using System.ComponentModel;

namespace RFASTSetupWizard
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        //PropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed must match the property name exactly, or bindings ignore it.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
