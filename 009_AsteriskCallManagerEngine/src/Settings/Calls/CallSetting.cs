/*
 * Stores a snapshot of one call or conference call so that call history can be saved and rebuilt.
 * The two Convert overloads copy a live Call or ConferenceCall into a CallSetting, and
 * IsConference records which kind it was. ConvertToCall goes the other way for a given client: it
 * builds the matching type and replays the end time through Destroy. Lookup results are copied
 * into a new list in both directions, so the snapshot and the live call never share one list
 * object.
 */
using System;
using System.Collections.Generic;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManagerEngine.Settings.Calls
{
    public class CallSetting
    {
        public Boolean IsConference { get; set; }
        public String Channel { get; set; }
        public String UniqueId { get; set; }

        public DateTime BeginTime { get; set; }
        
        public DateTime? EndTime { get; set; }
        
        public string PictureUri { get; set; }
        public string CallerIdName { get; set; }
        public string CallerIdNum { get; set; }
        /// <summary>
        /// Only the conference path writes and reads RoomNumber, so for a regular call it stays
        /// null.
        /// </summary>
        public string RoomNumber { get; set; }
        
        public CallerIdLookupResult SelectedCallerIdLookupResult { get; set; }

        public List<CallerIdLookupResult> CallerIdLookupResults { get; set; }

        public bool? HasUserSelectedCallerId { get; set; }

        public static CallSetting Convert(ConferenceCall conferenceCall)
        {
            var result = new CallSetting();
            result.IsConference = true;
            result.Channel = conferenceCall.Channel;
            result.BeginTime = conferenceCall.BeginTime;
            result.EndTime = conferenceCall.EndTime;
            // A conference call is stored with an empty UniqueId, and ConvertToCall doesn't read
            // it back for conferences.
            result.UniqueId = string.Empty;
            result.PictureUri = conferenceCall.PictureUri;
            result.CallerIdName = conferenceCall.CallerIdName;
            result.CallerIdNum = conferenceCall.CallerIdNum;

            result.SelectedCallerIdLookupResult = conferenceCall.SelectedCallerIdLookupResult;
            // The List constructor throws ArgumentNullException if
            // conferenceCall.CallerIdLookupResults is null.
            result.CallerIdLookupResults = new List<CallerIdLookupResult>(conferenceCall.CallerIdLookupResults);
            result.RoomNumber = conferenceCall.RoomNumber;

            result.HasUserSelectedCallerId = conferenceCall.HasUserSelectedCallerId;
            return result;
        }

        public static CallSetting Convert(Call call)
        {
            var result = new CallSetting();
            result.IsConference = false;
            result.Channel = call.Channel;
            result.BeginTime = call.BeginTime;
            result.EndTime = call.EndTime;
            result.UniqueId = call.UniqueId;
            result.PictureUri = call.PictureUri;
            result.CallerIdName = call.CallerIdName;
            result.CallerIdNum = call.CallerIdNum;

            result.SelectedCallerIdLookupResult = call.SelectedCallerIdLookupResult;
            // The same rule applies here: a null call.CallerIdLookupResults throws. RoomNumber is
            // not set on this path.
            result.CallerIdLookupResults = new List<CallerIdLookupResult>(call.CallerIdLookupResults);

            result.HasUserSelectedCallerId = call.HasUserSelectedCallerId;
            return result;
        }

        /// <summary>
        /// Rebuilds a call object for client.
        /// </summary>
        public IAsteriskCall ConvertToCall(IAMIClient client)
        {
            // IsConference picks the type to rebuild. A setting saved from a Call comes back as a
            // Call, and one saved from a ConferenceCall comes back as a ConferenceCall.
            if (IsConference == false)
            {
                var call = new Call(client);
                call.Channel = Channel;
                call.BeginTime = BeginTime;
                // A stored EndTime is handed to Destroy rather than set directly. When EndTime is
                // null, Destroy isn't called.
                if (EndTime != null)
                    call.Destroy(EndTime.Value);
                call.UniqueId = UniqueId;
                call.PictureUri = PictureUri;
                call.CallerIdName = CallerIdName;
                call.CallerIdNum = CallerIdNum;

                call.SelectedCallerIdLookupResult = SelectedCallerIdLookupResult;
                // If CallerIdLookupResults is null, for example in a setting never filled by
                // Convert, nothing is added and nothing throws.
                foreach (var lookupResult in CallerIdLookupResults ?? new List<CallerIdLookupResult>())
                    call.CallerIdLookupResults.Add(lookupResult);

                // A null HasUserSelectedCallerId is read back as false.
                call.HasUserSelectedCallerId = HasUserSelectedCallerId.GetValueOrDefault();
                return call;
            }
            else
            {
                var call = new ConferenceCall(client);
                call.Channel = Channel;
                call.BeginTime = BeginTime;
                if (EndTime != null)
                    call.Destroy(EndTime.Value);
                call.RoomNumber = RoomNumber;
                call.PictureUri = PictureUri;
                call.CallerIdName = CallerIdName;
                call.CallerIdNum = CallerIdNum;

                call.SelectedCallerIdLookupResult = SelectedCallerIdLookupResult;
                foreach (var lookupResult in CallerIdLookupResults ?? new List<CallerIdLookupResult>())
                    call.CallerIdLookupResults.Add(lookupResult);

                call.HasUserSelectedCallerId = HasUserSelectedCallerId.GetValueOrDefault();
                return call;
            }
        }
    }
}
