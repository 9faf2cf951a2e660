/*
 * Holds one Asterisk Manager connection entry: host, port, credentials, prefix, display name,
 * feature codes and the last connection error. Each property setter raises PropertyChanged even
 * when the value is unchanged, so bound views refresh. The IDataErrorInfo members report no errors
 * for any column. GetHash joins the connection fields into one string for comparing entries, and
 * Clone returns a shallow copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AsteriskCallManagerPluginAPI
{
    [Serializable]
    public class AMIServer : ObservableObject, IDataErrorInfo, ICloneable
    {
        #region Constructors

        public AMIServer()
        {
        }

        public AMIServer(string friendlyName, string host, int port, string username, string password, IEnumerable<FeatureCode> featureCodes)
        {
            FriendlyName = friendlyName;
            Host = host;
            Port = port;
            Username = username;
            Password = password;
            // The passed codes are copied into a new collection, so later changes to the source
            // list do not reach this server; a null sequence makes the collection constructor
            // throw.
            FeatureCodes = new ObservableCollection<FeatureCode>(featureCodes);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Initialized here so that an instance made by the parameterless constructor starts with
        /// an empty list rather than null.
        /// </summary>
        public ObservableCollection<FeatureCode> FeatureCodes { get; set; } = new ObservableCollection<FeatureCode>();

        public bool IsProvidedByPlugin { get; set; }

        public bool IsProvidedByConfig { get; set; }

        private long _id;

        public long Id
        {
            get => _id;
            set
            {
                _id = value;
                InvokePropertyChanged();
            }
        }

        private string _prefix;

        public string Prefix
        {
            get => _prefix;
            set
            {
                _prefix = value;
                InvokePropertyChanged();
            }
        }

        private string _host;

        public string Host
        {
            get => _host;
            set
            {
                _host = value;
                InvokePropertyChanged();
            }
        }

        private int _port;

        public int Port
        {
            get => _port;
            set
            {
                _port = value;
                InvokePropertyChanged();
            }
        }

        private string _username;

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                InvokePropertyChanged();
            }
        }

        private string _password;

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                InvokePropertyChanged();
            }
        }

        private string _friendlyName;

        public string FriendlyName
        {
            get => _friendlyName;
            set
            {
                _friendlyName = value;
                InvokePropertyChanged();
            }
        }
        
        private string _lastConnectionError;

        public string LastConnectionError
        {
            get => _lastConnectionError;
            set
            {
                _lastConnectionError = value;
                InvokePropertyChanged();
            }
        }

        #endregion Properties

        #region Methods

        public string Error { get; }

        public string this[string columnName]
        {
            get
            {
                // Returning null for every column tells WPF validation that each field is valid.
                return null;
            }
        }

        /// <summary>
        /// Example: host "pbx", port 5038, user "ami" and password "pw" give "pbx5038amipw".
        /// FriendlyName, Prefix and Id are left out, so entries that differ only in those fields
        /// hash alike.
        /// </summary>
        public string GetHash()
        {
            var sb = new StringBuilder();

            sb.Append(_host);
            sb.Append(_port);
            sb.Append(_username);
            sb.Append(_password);

            return sb.ToString();
        }

        public object Clone()
        {
            // MemberwiseClone copies field values, so the clone shares the same FeatureCodes
            // collection with the original, and a code added to one shows up in both.
            return MemberwiseClone();
        }
        #endregion Methods
    }
}
