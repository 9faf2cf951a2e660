using System;
using System.Collections.ObjectModel;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerPluginAPI
{
    public class Call : AsteriskCall, ICall
    {
        #region Properties

        public ObservableCollection<CallerIdLookupResult> CallerIdLookupResults { get;} = new ObservableCollection<CallerIdLookupResult>();
        public string BridgedUniqueId{ get; set; }
        public string BridgedChannel { get; set; }
        public CallerIdLookupResult SelectedCallerIdLookupResult { get; set; }

        public string PictureUri { get; set; }

        public bool IsFeatureCode { get; set; }

        public bool HasUserSelectedCallerId { get; set; }

        public string Title
        {
            get
            {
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
