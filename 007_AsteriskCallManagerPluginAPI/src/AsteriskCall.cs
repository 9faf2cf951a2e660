/*
 * Models one call for the UI: it records when the call began, ended and went on hold, holds its
 * CallState, and turns those values into timer strings. The strings are computed on each read and
 * raise no notifications of their own. UpdateTime announces them and then waits a second, so a
 * caller can refresh the display in a loop. Hangup is passed on to the AMI client given at
 * construction.
 */
using System;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerPluginAPI
{
    public class AsteriskCall : ObservableObject, IAsteriskCall
    {
        public IAMIClient Client { get; protected set; }
        public string Channel { get; set; }

        public AsteriskCall(IAMIClient client)
        {
            Client = client;
            BeginTime = DateTime.Now;
        }

        public async Task UpdateTime()
        {
            InvokePropertyChanged(nameof(TotalTime));
            InvokePropertyChanged(nameof(TotalTimeString));
            InvokePropertyChanged(nameof(HoldTimeString));
            InvokePropertyChanged(nameof(CurrentStateTimeString));
            await Task.Delay(1000);
        }

        /// <summary>
        /// This is local now minus BeginTime, which the constructor sets from DateTime.Now.
        /// </summary>
        public TimeSpan TotalTime => (DateTime.UtcNow.ToLocalTime() - BeginTime);

        public string TotalTimeString
        {
            get
            {
                var totalTime = TotalTime;
                // Example: 45 minutes gives "45:00", and 1 hour 5 minutes gives "01:05:00".
                return totalTime.TotalHours < 1
                    ? totalTime.ToString(@"mm\:ss")
                    : totalTime.ToString(@"hh\:mm\:ss");
            }
        }

        public string HoldTimeString
        {
            get
            {
                // Only CallState.Hold, whose friendly name is "On Hold", counts here; Holding is
                // named "Holding" and shows nothing. Example: a hold that started 90 seconds ago
                // gives "01:30".
                if (State == null || State.FriendlyName.ToUpper() != "ON HOLD")
                    return string.Empty;

                return HoldStartTime == null
                    ? string.Empty
                    : (DateTime.Now - HoldStartTime.Value).ToString(@"mm\:ss");
            }
        }

        public string CurrentStateTimeString
        {
            get
            {
                if (State != null)
                {
                    // This is a substring test, so Ringing ("RINGING"), Hold ("ON HOLD") and Ring
                    // ("RING") all pass, and the time shown counts from BeginTime, not from
                    // HoldStartTime. The conference check compares the exact type, so a subclass
                    // of ConferenceCall still gets a time.
                    if (!"ON HOLD,RINGING".Contains(State.FriendlyName.ToUpper()))
                        return string.Empty;
                    else if (this.GetType() == typeof(ConferenceCall))
                        return string.Empty;
                    else if (State.FriendlyName.ToUpper() == "ON HOLD" && IsSelected)
                        return string.Empty;
                    else
                        return (DateTime.Now - BeginTime).ToString(@"mm\:ss");
                }
                else
                  return string.Empty;
            }
        }

        public string CurrentStateTimeDescription
        {
            get
            {
                if (State == null)
                    return "unkn";

                // Only Ringing gives "Ring Time"; Ring and every state other than Hold give an
                // empty string.
                return State.FriendlyName.ToUpper() == "RINGING"
                    ? "Ring Time"
                    : State.FriendlyName.ToUpper() == "ON HOLD"
                        ? "On Hold"
                        : string.Empty;
            }
        }

        private DateTime _beginTime;
        private DateTime? _endTime;
        private DateTime? _holdStartTime;
        private CallState _state;
        private bool _isSelected;

        public DateTime BeginTime { get => _beginTime; set => SetField(ref _beginTime, value); }
        public DateTime? EndTime { get => _endTime; set => SetField(ref _endTime, value); }
        public DateTime? HoldStartTime { get => _holdStartTime; set => SetField(ref _holdStartTime, value); }
        public string UniqueId { get; set; }
        public CallState State { get => _state; set => SetField(ref _state, value); }
        public bool CallIgnored { get; set; }
        public bool IsSelected { get => _isSelected; set => SetField(ref _isSelected, value); }

        /// <summary>
        /// Marks the call as ended at the given time.
        /// </summary>
        public void Destroy(DateTime endTime)
        {
            EndTime = endTime;
            State = CallStates.Down;
        }

        /// <summary>
        /// Drops The Call
        /// </summary>
        public async void HangupAsync()
        {
            await Client.HangupAsync(this);
        }

        public override string ToString()
            => $"Channel: {Channel}, Unique Id: {UniqueId}, State: {State}";
    }
}
