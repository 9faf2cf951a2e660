/*
 * Base for the notifying models: InvokePropertyChanged raises PropertyChanged with the calling
 * member's name, and SetField skips equal values, so only real changes notify.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq.Expressions;

namespace AsteriskCallManagerPluginAPI
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void InvokePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Example: setting a property to its current value returns before the assignment, so
            // bindings see no event.
            if (EqualityComparer<T>.Default.Equals(field, value)) { return;}
            field = value;
            InvokePropertyChanged(propertyName);
        }
    }
}
