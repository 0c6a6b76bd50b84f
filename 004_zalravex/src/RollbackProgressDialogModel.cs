/*
 * Backs a rollback progress dialog with a title set once in the constructor and the standard
 * property-change event that bindings subscribe to.
 */
using System.ComponentModel;
using System.Windows.Threading;

namespace zalravex
{
    class RollbackProgressDialogModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public string dialogTitle { get; set; }


        public RollbackProgressDialogModel(string title)
        {
            this.dialogTitle = title;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local first keeps a handler removed between the null check
            // and the call from causing a null reference.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
