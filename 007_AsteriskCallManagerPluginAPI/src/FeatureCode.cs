/*
 * Holds one named dial code with voicemail and exact-match flags; each setter raises
 * PropertyChanged, and the IDataErrorInfo members report no errors for any column.
 */
using System;
using System.ComponentModel;

namespace AsteriskCallManagerPluginAPI
{
    [Serializable]
    public class FeatureCode : ObservableObject, IDataErrorInfo, ICloneable
    {
        public FeatureCode()
        {
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                InvokePropertyChanged();
            }
        }

        private string _code;

        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                InvokePropertyChanged();
            }
        }

        private bool _isVoiceMail;
        public bool IsVoiceMail
        {
            get => _isVoiceMail;
            set
            {
                _isVoiceMail = value;
                InvokePropertyChanged();
            }
        }

        private bool _exactMatch;
        public bool ExactMatch
        {
            get => _exactMatch;
            set
            {
                _exactMatch = value;
                InvokePropertyChanged();
            }
        }

        public string Error { get; }

        /// <summary>
        /// Null for every column means WPF validation treats each field as valid.
        /// </summary>
        public string this[string columnName] => null;

        public override string ToString()
            => $"Name: {Name}, Code: {Code}";
        
        public object Clone()
        {
            // All four properties are strings or bools, so the new instance shares nothing mutable
            // with the original, and it starts with no PropertyChanged subscribers.
            return new FeatureCode { Name = Name, Code = Code, IsVoiceMail = IsVoiceMail, ExactMatch = ExactMatch };
        }
    }
}
