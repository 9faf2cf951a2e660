/*
 * Runs a local ObleLiaApiServer on a free loopback port, serving the JSON in Data, and saves
 * LgAuthenticationSettings that aim the plug-in's API, authorize and token addresses and its token
 * public key at it. xUnit calls InitializeAsync and DisposeAsync around each test, so every test
 * gets a new server while the one settings file is rewritten. Sign-in goes through Oauth2Manager,
 * with an HttpClient acting as the browser on the authorize address. The refresh token it yields
 * seeds a new JwtTokenManager, and Api2Client makes its calls through that manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using ObleLia;
using ObleLia.Settings;
using ObleLiaApi;
using Xunit;

namespace AsteriskCallManager.Tests
{
    /// <summary>
    /// The ObleLia plug-in against its services' stand-in. The plug-in class builds WPF views in
    /// its constructor, which cannot run here, so these drive the parts below it the way it does:
    /// Oauth2Manager, JwtTokenManager, Api2Client and LgAuthenticationSettings.
    /// </summary>
    public class ObleLiaTests : IAsyncLifetime
    {
        /// <summary>
        /// The assertions below depend on these values: extension 1007 for person 7, the client's
        /// home phone, the suspended Watercraft policy W-1 and the single outbound caller ID.
        /// </summary>
        private const string Data = """
            {"People": [{"PersonId": 7, "FirstName": "Ada", "LastName": "Lovelace", "Extension": "1007", "Email": "ada@example.com"}],
             "Clients": [{"FirstName": "Pat", "LastName": "O'Neil", "AgencyName": "Springfield", "HomePhone": "555-010-2000",
                          "Policies": [{"Title": "Boat", "Type": "Watercraft", "IsSuspended": true, "PolicyNumber": "W-1"}]}],
             "OutboundCallerIds": [{"Id": 1, "Name": "Main line", "Number": "5550100000"}]}
            """;

        private ObleLiaApiServer _server;

        public async Task InitializeAsync()
        {
            var dataFile = Path.GetTempFileName();
            await File.WriteAllTextAsync(dataFile, Data);
            // Binding to port 0 lets the operating system pick a free port; the listener is
            // stopped once that port is read, so the server can bind it.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            // A new 2048-bit RSA key for each test; the server's public key, as XML, is saved
            // below as TokenPublicKey.
            _server = new ObleLiaApiServer(dataFile, ((IPEndPoint)freePort.LocalEndpoint).Port, RSA.Create(2048));
            freePort.Stop();
            _server.Start();
            // The plug-in's settings point it at the stand-in.
            await new LgAuthenticationSettings
            {
                ApiAddress = _server.Address,
                AuthorizeAddress = _server.Address + "/authorize",
                TokenAddress = _server.Address + "/token",
                TokenPublicKey = _server.PublicKeyXml
            }.SaveToDiskAsync();
        }

        public Task DisposeAsync()
        {
            _server.Dispose();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The sign-in's first step: the test is the browser, which the authorize address sends to
        /// the plug-in's listener with a code. Returns the refresh token the code was traded for.
        /// </summary>
        private async Task<string> SignInAsync()
        {
            // The listener's task is taken before the browser request is sent and awaited only
            // afterwards, so the wait and the request overlap.
            var refreshToken = Oauth2Manager.RequestAccessCode();
            // Not awaited: the default handler follows the authorize redirect to the redirect URI,
            // where the listener takes the code. The URI is escaped because it sits inside a query
            // string.
            _ = new HttpClient().GetAsync($"{_server.Address}/authorize?response_type=code&redirect_uri={Uri.EscapeDataString("http://127.0.0.1:8888/response/")}");
            // The 30-second WaitAsync turns a sign-in that never completes into a TimeoutException
            // instead of a hung test.
            return await refreshToken.WaitAsync(TimeSpan.FromSeconds(30));
        }

        private static JwtTokenManager Session(string refreshToken)
        {
            // Holds only a refresh token, so the tests expect GetAccessTokenAsync to trade it for
            // an access token, or to return null once it has been revoked.
            var tokens = new JwtTokenManager();
            tokens.SetRefreshToken(refreshToken);
            return tokens;
        }

        [Fact]
        public async Task SignInSignsTheUserInWithTheTokensName()
        {
            var tokens = Session(await SignInAsync());

            // The principal's name must join the person's first and last names from Data, and its
            // email claim must match the person's Email.
            var user = tokens.ValidateToken(await tokens.GetAccessTokenAsync());

            Assert.Equal("Ada Lovelace", user.Identity.Name);
            Assert.Equal("ada@example.com", user.FindFirst("email").Value);
        }

        [Fact]
        public async Task SessionIsRestoredAtStartFromTheStoredRefreshToken()
        {
            // Loads, updates and saves the settings, then loads them again as a restart would, so
            // the refresh token must survive the round trip through disk.
            var settings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            settings.RefreshToken = await SignInAsync();
            await settings.SaveToDiskAsync();

            var tokens = Session((await AppSetting.LoadSettingAsync<LgAuthenticationSettings>()).RefreshToken);

            Assert.Equal("Ada Lovelace", tokens.ValidateToken(await tokens.GetAccessTokenAsync()).Identity.Name);
        }

        [Fact]
        public async Task SignInReadsTheCodeAmongOtherParametersAndNoneWhenDenied()
        {
            var refreshToken = Oauth2Manager.RequestAccessCode();
            // Redirects are not followed, so the test can read the Location header and add a state
            // parameter; the listener must still find the code among the other query parameters.
            var redirect = await new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
                .GetAsync($"{_server.Address}/authorize?response_type=code&redirect_uri={Uri.EscapeDataString("http://127.0.0.1:8888/response/")}");
            _ = new HttpClient().GetAsync(redirect.Headers.Location + "&state=1");
            Assert.NotNull(await Session(await refreshToken.WaitAsync(TimeSpan.FromSeconds(30))).GetAccessTokenAsync());

            var denied = Oauth2Manager.RequestAccessCode();
            // A redirect that carries an error and no code must complete the task with null,
            // rather than throw or hang.
            _ = new HttpClient().GetAsync("http://127.0.0.1:8888/response/?error=access_denied");
            Assert.Null(await denied.WaitAsync(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public async Task DirectoryAndAmsClientSearch()
        {
            var api = new Api2Client(Session(await SignInAsync()));

            // The text is expected to match a first name and the start of a last name, and the
            // client's name in lower case. A client's name finds no employee, so the two searches
            // stay apart.
            Assert.Equal("1007", (await api.EmployeeSearch("ada love")).Single().Extension);
            Assert.Equal("Springfield", (await api.Ams360ClientSearch("o'neil")).Single().AgencyName);
            Assert.Empty(await api.EmployeeSearch("pat"));
        }

        [Fact]
        public async Task CallerIdLookupByNumberWithPolicies()
        {
            var api = new Api2Client(Session(await SignInAsync()));

            // The directory lookup finds the person by extension 1007. The Ams360 lookup passes
            // 15550102000 and is expected to reach the client stored as 555-010-2000.
            Assert.Equal(7, (await api.CallerIdLookupLgDirectory("1007")).Single().PersonId);
            var policy = (await api.CallerIdLookupAms360("15550102000")).Single().Policies.Single();
            Assert.Equal(("Watercraft", true, "W-1"), (policy.Type, policy.IsSuspended, policy.PolicyNumber));
        }

        [Fact]
        public async Task OutboundCallerIdsAreLoaded()
        {
            var api = new Api2Client(Session(await SignInAsync()));

            var callerId = (await api.LookupOutBoundIds()).Single();

            Assert.Equal(("Main line", "5550100000"), (callerId.Name, callerId.Number));
        }

        [Fact]
        public async Task RevokedRefreshTokenSignsTheUserOut()
        {
            var refreshToken = await SignInAsync();
            await new Api2Client(Session(refreshToken)).RevokeToken();

            // A session that needs a new access token gets none, and the call throws what makes
            // ObleLia sign the user out (RefreshTokenExpired).
            await Assert.ThrowsAsync<ExpiredRefreshTokenException>(() => new Api2Client(Session(refreshToken)).EmployeeSearch("ada"));
        }

        [Fact]
        public async Task SignOutRevokesOnlyThisRefreshToken()
        {
            var refreshToken = await SignInAsync();
            // Two sign-ins give two refresh tokens; revoking the first must leave the second still
            // able to get access tokens.
            var other = await SignInAsync();

            await new Api2Client(Session(refreshToken)).RevokeToken();

            Assert.Null(await Session(refreshToken).GetAccessTokenAsync());
            Assert.NotNull(await Session(other).GetAccessTokenAsync());
        }
    }
}
