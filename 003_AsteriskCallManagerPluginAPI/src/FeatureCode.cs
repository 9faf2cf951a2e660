/*
 * Describes a named dial code with flags for voicemail and exact matching. Each property raises a
 * change notification, and blank Name or Code values are reported through IDataErrorInfo, which
 * WPF bindings query by property name.
 */
using System;

namespace AsteriskCallManagerPluginAPI
{
    public class FeatureCode : ObservableObject, ICloneable, System.ComponentModel.IDataErrorInfo
    {
        private string _code;
        private bool _exactMatch;
        private string _name;
        private bool _isVoiceMail;

        public FeatureCode()
        {
            ExactMatch = false;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                SetField(ref _name, value);
            }
        }
        public string Code { get { return _code; } set { SetField(ref _code, value); } }

        public bool IsVoiceMail { get { return _isVoiceMail; } set { SetField(ref _isVoiceMail, value); } }

        public bool ExactMatch { get { return _exactMatch; } set { SetField(ref _exactMatch, value); } }
        public string Error
        {
            get
            {
                // There is no object-level error; validation happens only per property through the
                // indexer.
                return null;
            }
        }

        /// <summary>
        /// Returns a message for a blank Name or Code and null for any other property; the Code
        /// message calls it a number.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "Name")
                {
                    if (string.IsNullOrEmpty(Name))
                        result = "Name cannot be blank.";
                }

                if (columnName == "Code")
                {
                    if (string.IsNullOrEmpty(Code))
                        result = "Number cannot be blank.";
                }

                return result;
            }
        }

        public override string ToString()
        {
            // For name Park, code 700 and exact match this gives "Park - 700 (Exact Match)";
            // without exact match the text ends with a trailing space.
            return Name + " - " + Code + " " + (ExactMatch ? "(Exact Match)" : "");
        }

        /// <summary>
        /// Copy of the values. The clone starts without the source's PropertyChanged subscribers.
        /// </summary>
        public object Clone()
        {
            return new FeatureCode { Name = Name, Code = Code, IsVoiceMail = IsVoiceMail, ExactMatch = ExactMatch };
        }
    }
}
