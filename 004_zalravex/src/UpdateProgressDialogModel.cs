/*
 * Holds the title of an update progress dialog, set once by the constructor, and offers a helper
 * that raises PropertyChanged for a named property.
 */
using System;
using System.ComponentModel;

namespace zalravex
{
    class UpdateProgressDialogModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public String dialogTitle { get; set; }

        public UpdateProgressDialogModel(String title)
        {
            this.dialogTitle = title;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local before the null check keeps a handler removed meanwhile
            // from causing a call on null.
            var eve = this.PropertyChanged;
            if (eve != null)
            {
                eve(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        
    }
}
