/*
 * Models a configured phone extension: its connection details, the server it belongs to, voicemail
 * counts and where it was provided from, with each setter raising a change notification through
 * SetField. Derived properties build the dial channel, an info line and an editability flag from
 * those fields. The indexer supplies WPF validation messages for a blank Name or Extension, and
 * GetHash yields a fingerprint of name, extension and protocol.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace AsteriskCallManagerPluginAPI
{
    public class Phone : ObservableObject, System.ComponentModel.IDataErrorInfo
    {
        private string _extension;
        private PhoneFeatureProvider _featureProvider;
        private bool _autoConnect;
        private bool _isProvidedByPlugin;
        private bool _isProvidedByConfig;
        private string _name;
        private int _newVoiceMails;
        private int _oldVoiceMails;
        private int _urgVoiceMails;
        private long _id;
        private PhoneProtocols _protocol;
        private AMIServer _server;
        private string _context;
        private string _userAgent;

        #region Public Properties
        public string Name { get { return _name; } set { SetField(ref _name, value); } }

        public long Id
        {
            get { return _id; }
            set { SetField(ref _id, value); }
        }

        public bool IsProvidedByPlugin
        {
            get { return _isProvidedByPlugin; }
            set { SetField(ref _isProvidedByPlugin, value); }
        }

        public bool IsProvidedByConfig
        {
            get { return _isProvidedByConfig; }
            set { SetField(ref _isProvidedByConfig, value); }
        }

        public string Extension { get { return _extension; } set { SetField(ref _extension, value); } }

        public bool AutoConnect { get { return _autoConnect; } set { SetField(ref _autoConnect, value); } }

        public string Provider { get { return _context; } set { SetField(ref _context, value); } }
        public string Context { get { return _context; } set { SetField(ref _context, value); } }

        public string UserAgent { get { return _userAgent; } set { SetField(ref _userAgent, value); } }

        public PhoneFeatureProvider FeatureProvider { get { return _featureProvider; } set { SetField(ref _featureProvider, value); } }

        public PhoneProtocols Protocol { get { return _protocol; } set { SetField(ref _protocol, value); } }

        public AMIServer Server { get { return _server; } set { SetField(ref _server, value); } }

        public int NewVoiceMails { get { return _newVoiceMails; } set { SetField(ref _newVoiceMails, value); } }
       
        public int OldVoiceMails { get { return _oldVoiceMails; } set { SetField(ref _oldVoiceMails, value); } }

        public int UrgVoiceMails { get { return _urgVoiceMails; } set { SetField(ref _urgVoiceMails, value); } }

        /// <summary>
        /// Built from the protocol's enum member name, a slash, then the extension; with extension
        /// 1001 that is the member name followed by /1001, and a protocol value with no named
        /// member gives just /1001.
        /// </summary>
        public string Channel { get { return Enum.GetName(typeof(AsteriskCallManagerPluginAPI.PhoneProtocols), Protocol) + "/" + Extension; } }

        /// <summary>
        /// A phone without a server, or on a server that no plugin provided, can be edited.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return Server == null || Server.IsProvidedByPlugin == false;
            }
        }

        public string Info
        {
            get
            {
                // The provider line is appended only when Provider is non-empty; Name, Extension
                // and Protocol always appear, separated by spaces.
                var message = (String.IsNullOrEmpty(Provider) ? "" : Environment.NewLine + "Connection details for this phone provided by " + Provider);
                return String.Format("{0} {1} ({2}) {3}", Name, Extension, Protocol, message);
            }
        }

        /// <summary>
        /// Bindings call this with a property name; it returns a message for a blank Name or
        /// Extension and null otherwise.
        /// </summary>
        public string this[string columnName]
        {
            get
            {

                String result = null;
                if (columnName == "Name")
                {
                    if (String.IsNullOrEmpty(Name))
                        result = "Please enter Name";
                }

                if (columnName == "Extension")
                {
                    if (String.IsNullOrEmpty(Extension))
                        result = "Please enter an Extension";
                }

                return result;
            }
        }

        public string Error
        {
            get { return null; }
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return Info;
        }

        /// <summary>
        /// SHA-1 over the ASCII bytes of Name, Extension and the protocol name joined with no
        /// separator, returned as 40 uppercase hex digits once BitConverter's dashes are removed;
        /// characters outside ASCII become question marks before hashing.
        /// </summary>
        public String GetHash()
        {
            var bytes = Encoding.ASCII.GetBytes(Name + Extension + Protocol.ToString());
            var provider = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            return System.BitConverter.ToString(provider.ComputeHash(bytes)).Replace("-", "");
        }
        #endregion
    }
}
