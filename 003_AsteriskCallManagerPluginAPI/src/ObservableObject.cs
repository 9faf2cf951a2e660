/*
 * Base for types that report property changes: setters call SetField, which stores a new value and
 * raises PropertyChanged with the calling property's name, filled in by CallerMemberName.
 */
using System;
using System.Runtime.CompilerServices;

namespace AsteriskCallManagerPluginAPI
{
    public class ObservableObject : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void InvokePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) => InvokePropertyChanged(propertyName);

        protected virtual void SetField<T>(ref T field, T value, [CallerMemberName]string propertyName = null)
        {
            // Values that are equal under the default comparer return early, so setting the same
            // value raises no event.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            InvokePropertyChanged(propertyName);
        }
    }
}
