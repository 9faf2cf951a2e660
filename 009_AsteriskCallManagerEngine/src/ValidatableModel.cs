/*
 * Base class for models that report validation errors through INotifyDataErrorInfo and raise a
 * PropertyChanged event. HasErrors asks GetErrors for the empty property name, which
 * INotifyDataErrorInfo treats as errors for the whole object. The base GetErrors always returns an
 * empty sequence, so HasErrors stays false unless a subclass overrides GetErrors. ForceValidation
 * raises ErrorsChanged with an empty name so that listeners query the errors again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AsteriskCallManagerEngine
{
    public class ValidatableModel : INotifyDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get
            {
                var errors = GetErrors(string.Empty);
                // A null result from an override also counts as having no errors.
                return errors != null && errors.Cast<object>().Any();
            }
        }

        public virtual void ForceValidation()
        {
            OnErrorsChanged(string.Empty);
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so calling this from a property setter with
        /// no argument reports that property. The virtual overload below lets a subclass intercept
        /// every raise.
        /// </summary>
        protected void OnErrorsChanged([CallerMemberName] string propertyName = null)
        {
            OnErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        protected virtual void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(sender, e);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        public virtual IEnumerable GetErrors([CallerMemberName] string propertyName = null)
        {
            return Enumerable.Empty<object>();
        }
    }
}
