/*
 * Saves server, phone and call-history settings to disk and loads them back through AppSetting. It
 * checks that fields, the link from phone to server, and the state of finished calls survive the
 * round trip.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AsteriskCallManagerEngine;
using AsteriskCallManagerEngine.Settings.Calls;
using AsteriskCallManagerEngine.Settings.Servers;
using AsteriskCallManagerPluginAPI;
using Xunit;

namespace AsteriskCallManager.Tests
{
    public class EngineSettingsTests
    {
        [Fact]
        public async Task ServersPhonesAndCallHistoryAreSavedAndReadBack()
        {
            // The feature code *98 and Id 7 are values the loaded server must show. The Id is
            // compared as the long 7L.
            var server = new AMIServer("PBX", "127.0.0.1", 5039, "admin", "secret", new[] { new FeatureCode { Name = "Voicemail", Code = "*98", IsVoiceMail = true } }) { Id = 7 };
            var phone = new Phone { Name = "Desk", Extension = "101", Server = server, AutoConnect = true, Id = 3 };
            var client = new Asterisk18Client();
            var call = new Call(client) { Channel = "SIP/101-1", UniqueId = "1.1", CallerIdNum = "5551234567", CallerIdName = "Alice" };
            call.CallerIdLookupResults.Add(new CallerIdLookupResult { Name = "Alice Smith" });
            // Destroy gives the call an EndTime two minutes after BeginTime. Both times must read
            // back, and the loaded call is expected to be Down.
            call.Destroy(call.BeginTime.AddMinutes(2));
            var conference = new ConferenceCall(client) { Channel = "ConfBridge/9000", RoomNumber = "9000", BeginTime = call.BeginTime.AddHours(-1) };

            var servers = new ServerSettings();
            servers.Servers.Add((ServerSetting)server);
            var phones = new PhoneSettings();
            phones.Phones.Add((PhoneSetting)phone);
            var history = new CallHistorySettings();
            history.Calls.Add(CallSetting.Convert(call));
            history.Calls.Add(CallSetting.Convert(conference));
            // All three settings are saved before any of them is loaded.
            Assert.False((await servers.SaveToDiskAsync()).HasError);
            Assert.False((await phones.SaveToDiskAsync()).HasError);
            Assert.False((await history.SaveToDiskAsync()).HasError);

            var loadedServer = (AMIServer)(await AppSetting.LoadSettingAsync<ServerSettings>()).Servers.Single();
            Assert.Equal(("127.0.0.1", 5039, 7L, "*98"), (loadedServer.Host, loadedServer.Port, loadedServer.Id, loadedServer.FeatureCodes.Single().Code));
            // The loaded phone gets its server from the list passed in; Assert.Same shows it links
            // to that exact instance.
            var loadedPhone = (await AppSetting.LoadSettingAsync<PhoneSettings>()).Phones.Single().ToPhone(new[] { loadedServer });
            Assert.Same(loadedServer, loadedPhone.Server);
            Assert.True(loadedPhone.AutoConnect);
            var loadedCalls = (await AppSetting.LoadSettingAsync<CallHistorySettings>()).Calls;
            // Calls read back in the order they were added: index 0 is the plain call and index 1
            // is the conference.
            var loadedCall = (Call)loadedCalls[0].ConvertToCall(client);
            Assert.Equal((call.BeginTime, call.EndTime, "1.1", "Alice"), (loadedCall.BeginTime, loadedCall.EndTime, loadedCall.UniqueId, loadedCall.CallerIdName));
            Assert.Equal(CallStates.Down, loadedCall.State);
            // The lookup result was saved with Name and is read back through DisplayName.
            Assert.Equal("Alice Smith", loadedCall.CallerIdLookupResults.Single().DisplayName);
            var loadedConference = (ConferenceCall)loadedCalls[1].ConvertToCall(client);
            Assert.Equal((conference.BeginTime, "9000"), (loadedConference.BeginTime, loadedConference.RoomNumber));
        }
    }
}
