/*
 * Keeps property values in a dictionary keyed by name and validates each value as it is set,
 * storing per-property error messages for INotifyDataErrorInfo bindings. Subclass properties call
 * _GetValue and _SetValue without a name, and CallerMemberName fills in the property's own name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace OutlookIntegrationPlugin
{
    /// <summary>
    /// The API's ObservableObject with property values kept by name and checked against their
    /// validation attributes (e.g. [Required]) on each set.
    /// </summary>
    public class ObservableObject : AsteriskCallManagerPluginAPI.ObservableObject, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Stays true while any property still has an error list; a valid set removes that
        /// property's entry.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;

        public IEnumerable GetErrors(string propertyName)
            => propertyName != null && _errors.TryGetValue(propertyName, out var errors) ? errors : new List<string>();

        /// <summary>
        /// A property that was never set gives default(T); a stored value of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        protected T _GetValue<T>([CallerMemberName] string propertyName = null)
            => _values.TryGetValue(propertyName, out var value) ? (T)value : default;

        protected void _SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            _values[propertyName] = value;
            var results = new List<ValidationResult>();
            // Checks the validation attributes of the property named by MemberName against value;
            // on success the property's errors are cleared, otherwise they are replaced.
            if (Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results))
                _errors.Remove(propertyName);
            else
                _errors[propertyName] = results.Select(r => r.ErrorMessage).ToList();
            // Raised on every set, even when the error state has not changed, and always before
            // PropertyChanged.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            InvokePropertyChanged(propertyName);
        }
    }
}
