/*
 * Checks plug-in API types on their own, without a server: the encrypted settings round trip,
 * AMIMessage parsing and output, FuzzySearch scores and the Utils dial-string helpers. It also
 * checks a held call's display and how an error flows out of ConferenceCaller.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.SearchResults;
using Xunit;

namespace AsteriskCallManager.Tests
{
    public class PluginApiTests
    {
        [Fact]
        public async Task SettingsAreSavedEncryptedAndReadBackInAFreshFolder()
        {
            var settings = new PluginSettings();
            settings.StoredPluginSettings.Add(new PluginSetting { Name = "Directory", IsEnabled = true });

            var result = await settings.SaveToDiskAsync();

            Assert.False(result.HasError, result.Message);
            // The plug-in name must not appear in the saved file as plain text; the load then
            // reads the setting back from disk.
            Assert.DoesNotContain("Directory", await File.ReadAllTextAsync(settings.FullPath));
            var loaded = await AppSetting.LoadSettingAsync<PluginSettings>();
            Assert.True(loaded.StoredPluginSettings.Single(p => p.Name == "Directory").IsEnabled);
        }

        [Fact]
        public void AmiMessageIsReadPastTheBannerAndWrittenWithCrLf()
        {
            // The banner line has no colon and is skipped, and the lookup by key ignores case. A
            // message without ActionID gives null. ToString leaves the banner out and ends every
            // line with CRLF, plus a blank line.
            var message = new AMIMessage("Asterisk Call Manager/5.0.0\r\nResponse: Success\r\nActionID: 42\r\nMessage: Authentication accepted\r\n\r\n");

            Assert.Equal("42", message.ActionId);
            Assert.Equal("Authentication accepted", message["message"]);
            Assert.Null(new AMIMessage("Event: Hangup\r\nUniqueid: 1.1\r\n\r\n").ActionId);
            Assert.Equal("Response: Success\r\nActionID: 42\r\nMessage: Authentication accepted\r\n\r\n", message.ToString());
        }

        [Fact]
        public void FuzzySearchRanksTheCloserMatchHigher()
        {
            var alice = new PersonSearchResult { Firstname = "Alice", Lastname = "Smith", Company = "Contoso" };
            var bob = new PersonSearchResult { Firstname = "Bob", Lastname = "Jones", Company = "Fabrikam" };
            alice.PhoneNumbers.Add(new PhoneNumber { Number = "5551234567" });

            Assert.True(FuzzySearch.CalculateScore("alice smith", alice) > FuzzySearch.CalculateScore("alice smith", bob));
            // A four-digit tail of a phone number must score at least 100.
            Assert.True(FuzzySearch.CalculateScore("4567", alice) >= 100);
        }

        [Fact]
        public void DialStringRules()
        {
            Assert.Equal("*97", Utils.GetDialableChars("*97"));
            Assert.Equal("5551234567#", Utils.GetDialableChars("(555) 123-4567 #"));
            Assert.Equal("5551234567", Utils.GetDigitsOnly("+(555) 123-4567"));
            // Letters map to keypad digits (F3 L5 O6 W9 E3 R7 S7), giving 3569377 after 1800, and
            // the dashes are dropped.
            Assert.Equal("18003569377", Utils.ConvertToDialable("1-800-FLOWERS"));
            // An 11-digit number loses its leading 1 when formatted, while a three-digit extension
            // is left as it is.
            Assert.Equal("(555) 123-4567", Utils.FormatFancyPhoneNumber("15551234567"));
            Assert.Equal("101", Utils.FormatFancyPhoneNumber("101"));
        }

        [Fact]
        public void AHeldCallShowsItsHoldTime()
        {
            var call = new Call(null) { State = CallStates.Hold, HoldStartTime = DateTime.Now.AddSeconds(-5) };

            Assert.Equal("On Hold", call.CurrentStateTimeDescription);
            Assert.NotEmpty(call.HoldTimeString);
        }

        [Fact]
        public async Task AFailedKickReachesTheCaller()
        {
            // DispatchProxy builds an IAMIClient whose every call returns a faulted Task, and
            // KickAsync must pass the InvalidOperationException on. DispatchProxy needs the proxy
            // type to be public with a parameterless constructor.
            var caller = new ConferenceCaller(DispatchProxy.Create<IAMIClient, FailingClient>());

            await Assert.ThrowsAsync<InvalidOperationException>(() => caller.KickAsync());
        }

        public class FailingClient : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
                => Task.FromException(new InvalidOperationException("Kick failed"));
        }
    }
}
