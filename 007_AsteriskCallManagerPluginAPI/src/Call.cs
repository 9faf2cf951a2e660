/*
 * Extends the basic call with caller ID data: the number and name from Asterisk, lookup results
 * from plugins, a picture, and the bridged peer's channel and unique id. Title is the name to
 * display. Because Title is computed, every property it reads raises a Title change in its setter.
 * The transfer, ignore and answer methods hand the call to the AMI client.
 */
using System;
using System.Collections.ObjectModel;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerPluginAPI
{
    public class Call : AsteriskCall, ICall
    {
        #region Properties

        private string _bridgedUniqueId;
        private string _bridgedChannel;
        private CallerIdLookupResult _selectedCallerIdLookupResult;
        private string _pictureUri;
        private bool _isFeatureCode;
        private bool _hasUserSelectedCallerId;

        public Call(IAMIClient client) : base(client)
        {
        }

        /// <summary>
        /// Get-only, so views bound to it keep the same collection while results are added and
        /// removed in place.
        /// </summary>
        public ObservableCollection<CallerIdLookupResult> CallerIdLookupResults { get;} = new ObservableCollection<CallerIdLookupResult>();
        public string BridgedUniqueId{ get => _bridgedUniqueId; set => SetField(ref _bridgedUniqueId, value); }
        public string BridgedChannel { get => _bridgedChannel; set => SetField(ref _bridgedChannel, value); }
        /// <summary>
        /// Title is raised even when SetField skips an unchanged value.
        /// </summary>
        public CallerIdLookupResult SelectedCallerIdLookupResult { get => _selectedCallerIdLookupResult; set { SetField(ref _selectedCallerIdLookupResult, value); InvokePropertyChanged(nameof(Title)); } }

        public string PictureUri { get => _pictureUri; set => SetField(ref _pictureUri, value); }

        public bool IsFeatureCode { get => _isFeatureCode; set => SetField(ref _isFeatureCode, value); }

        public bool HasUserSelectedCallerId { get => _hasUserSelectedCallerId; set { SetField(ref _hasUserSelectedCallerId, value); InvokePropertyChanged(nameof(Title)); } }

        public string Title
        {
            get
            {
                // Example: a lookup result chosen while HasUserSelectedCallerId is false still
                // shows CallerIdName. DisplayName appears only after the flag is set, and a null
                // selection falls back to CallerIdName.
                if (!HasUserSelectedCallerId)
                    return CallerIdName;
                return SelectedCallerIdLookupResult != null ? SelectedCallerIdLookupResult.DisplayName : CallerIdName;
            }
        }

        private string _callerIdName;

        public string CallerIdName
        {
            get => _callerIdName;
            set
            {
                // Unlike the SetField properties, this setter notifies even when the value is
                // unchanged.
                _callerIdName = value;
                InvokePropertyChanged();
                InvokePropertyChanged(nameof(Title));
            }
        }

        private string _callerIdNum;
        
        public string CallerIdNum
        {
            get => _callerIdNum;
            set
            {
                _callerIdNum = value;
                InvokePropertyChanged();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initiates An attended transfer
        /// </summary>
        public async void AttendedTransferAsync(string extension, string context = "from-internal")
        {
            // The context is passed to the client along with the extension, and the default
            // context differs between attended and blind transfer.
            await Client.AttendedTransferAsync(this, extension, context);
        }

        /// <summary>
        /// Initiates a blind tranfer
        /// </summary>
        public async void BlindTransferAsync(string extension, string context = "acm-do-not-autoanswer")
        {
            await Client.BlindTransferAsync(this, extension, context);
        }

        /// <summary>
        /// Ignores The Call
        /// </summary>
        public async void IgnoreCallAsync()
        {
            await Client.IgnoreCallAsync(this);
        }

        /// <summary>
        /// Answers The Call
        /// </summary>
        public async void AnswerAsync()
        {
            await Client.AnswerCallAsync(this);
        }

        #endregion Methods
    }
}
