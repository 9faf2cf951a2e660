/*
 * Toolbar entry for one call. It resolves its own call detail panel and the AMI client from the
 * Unity container, and shows the answer button only while this call rings and no other active call
 * is in progress. It watches State on this call and on every call in ActiveCalls, attaching to
 * calls as they are added and detaching as they leave. Once its own call is gone from ActiveCalls,
 * it drops all of these subscriptions.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManagerEngine;
using AsteriskCallManagerPluginAPI;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Unity;
using System.Linq;
using System.Windows;
using System.Collections.Specialized;

namespace AsteriskCallManager
{
    public class DockableToolbarCallControlViewModel : CallControlViewModel
    {
        public bool _isPopupOpen;
        public IAMIClient _amiClient;
        private Visibility _answerButtonVisibility;

        public DockableToolbarCallControlViewModel(IAsteriskCall call, Unity.IUnityContainer unityContainer) : base(call)
        {
            CallDetailControlViewModel = unityContainer.Resolve<CallDetailControlViewModel>();
            CallDetailControlViewModel.HideCloseButton();

            // The AMI client must be set before the visibility evaluation and subscription below,
            // both of which read ActiveCalls.
            _amiClient = unityContainer.Resolve<IAMIClient>();

            AnswerCallCommand = new DelegateParameterCommand<Call>((Call a) =>
            {
                // Answers without waiting for the result; a null parameter is ignored, as with
                // hangup below.
                a?.AnswerAsync();
            });

            HangupCallCommand = new DelegateParameterCommand<Call>((Call c) =>
            {
                c?.HangupAsync();
            });

            EvaluateAnswerButtonVisibility();
            Subscribe();
        }

        public CallDetailControlViewModel CallDetailControlViewModel { get; }

        public void CallerInformationText_MouseClicked(object sender, MouseButtonEventArgs e)
        {
            // Points the detail panel at this entry before opening the popup, so the popup shows
            // this call's data.
            CallDetailControlViewModel.SelectedCall = this;
            IsPopupOpen = true;
        }

        public void OnPopupClosed(object sender, EventArgs e)
        {
            // Clearing the selection makes the detail panel detach from this call's property
            // changes.
            CallDetailControlViewModel.SelectedCall = null;
        }

        /// <summary>
        /// Called once this call has left ActiveCalls; otherwise the long-lived ActiveCalls
        /// collection keeps this view model alive through its handlers. The toolbar's view model
        /// outlives its window, so the entry is not released when the control unloads.
        /// </summary>
        public void Unloaded()
        {
            Unsubscribe();
        }


        private void Call_PropertyChanged(object _sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Call.State))
            {
                EvaluateAnswerButtonVisibility();
            }
        }

        private void Unsubscribe()
        {
            Call.PropertyChanged -= Call_PropertyChanged;
            // The own call has already left the list, so its state watch is dropped here.
            Call.PropertyChanged -= activeCall_PropertyChanged;
            // A snapshot of the list is taken, so each remaining call loses the handler regardless
            // of later changes to the collection.
            _amiClient.ActiveCalls.ToList().ForEach(o => o.PropertyChanged -= activeCall_PropertyChanged);
            _amiClient.ActiveCalls.CollectionChanged -= ActiveCalls_CollectionChanged;
        }

        private void Subscribe()
        {
            Call.PropertyChanged += Call_PropertyChanged;
            _amiClient.ActiveCalls.ToList().ForEach(o => o.PropertyChanged += activeCall_PropertyChanged);
            _amiClient.ActiveCalls.CollectionChanged += ActiveCalls_CollectionChanged;
        }

        /// <summary>
        /// Runs on every change to ActiveCalls, so new calls get the State watch and departing
        /// calls lose it before the answer button is re-evaluated.
        /// </summary>
        private void ActiveCalls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null)
            {
                foreach (IAsteriskCall item in e.NewItems)
                {
                    item.PropertyChanged += activeCall_PropertyChanged;
                    EvaluateAnswerButtonVisibility();
                }
            }

            if (e.OldItems is not null)
            {
                foreach (IAsteriskCall item in e.OldItems)
                {
                    item.PropertyChanged -= activeCall_PropertyChanged;
                    EvaluateAnswerButtonVisibility();
                }
            }

            // Covers a removal and the clearing on disconnect, which carries no OldItems.
            if (!_amiClient.ActiveCalls.Contains(Call))
            {
                // Unsubscribing more than once does no harm, because removing a handler that is
                // not attached leaves the event unchanged.
                Unloaded();
            }
        }

        private void activeCall_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAsteriskCall.State))
            {
                EvaluateAnswerButtonVisibility();
            }
        }

        /// <summary>
        /// Example: this call Ringing while another call is on Hold shows the button, but if that
        /// other call is in any state other than Ringing, Down or Hold, the button is hidden. With
        /// an empty ActiveCalls list, All returns true, so only this call's own state decides.
        /// </summary>
        private void EvaluateAnswerButtonVisibility()
        {
            AnswerButtonVisibility = Call.State != CallStates.Ringing || !_amiClient.ActiveCalls.All(o => o.State == CallStates.Ringing ||
                                                                                                         o.State == CallStates.Down ||
                                                                                                         o.State == CallStates.Hold)
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
        }

        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                SetField(ref _isPopupOpen, value);
            }
        }

        public DelegateParameterCommand<Call> AnswerCallCommand { get; private set; }

        public DelegateParameterCommand<Call> HangupCallCommand { get; private set; }

        public IAMIClient AmiClient
        {
            get { return _amiClient; }
            set
            {
                SetField(ref _amiClient, value);
            }
        }

        public Visibility AnswerButtonVisibility
        {
            get { return _answerButtonVisibility; }
            set { SetField(ref _answerButtonVisibility, value); }
        }
    }
}
