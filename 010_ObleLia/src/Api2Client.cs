using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using ObleLia.Model.Api2Client;
using ObleLia.Models;
using Newtonsoft.Json;

namespace ObleLia
{
    public class Api2Client
    {
        private readonly JwtTokenManager _jwtTokenManager;
        private HttpClient HttpClient;

        // The data API's address, from the settings the manager read with the access token.
        private string _host => _jwtTokenManager.Settings.ApiAddress;

        /// <summary>
        /// Reuses one manager so every request shares its cached access token.
        /// </summary>
        public Api2Client(JwtTokenManager jwtTokenManager)
        {
            _jwtTokenManager = jwtTokenManager;

            HttpClient = new HttpClient();
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside an OData string literal, then
        /// percent-encodes it for the URL; null becomes an empty string, e.g. O'Neil gives
        /// O%27%27Neil.
        /// </summary>
        private static string EscapeODataString(string value)
        {
            return Uri.EscapeDataString((value ?? string.Empty).Replace("'", "''"));
        }

        /// <summary>
        /// Throws ExpiredRefreshTokenException when no valid access token can be had; a non-OK
        /// status or an empty "value" gives an empty list.
        /// </summary>
        public async Task<List<OutboundCallerId>> LookupOutBoundIds(CancellationToken ct = default)
        {
            var token = await _jwtTokenManager.GetAccessTokenAsync();
            if (token == null)
            {
                throw new ExpiredRefreshTokenException();
            }

            var outboundCallerIds = new List<OutboundCallerId>();

            var httpRequest = (HttpWebRequest)WebRequest.Create($"{_host}/OutboundCallerIds");
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "GET";
            httpRequest.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {token}");
            httpRequest.Headers.Add("X-LGAppName", "CallManager");

            // GetResponseAsync throws WebException for most error statuses, so the status check
            // below is reached only for statuses it lets through.
            using var httpResponse = await httpRequest.GetResponseAsync(ct);

            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                return outboundCallerIds;
            }

            using var streamReader = new StreamReader(httpResponse.GetResponseStream());
            var result = await streamReader.ReadToEndAsync();

            var resultObject = JsonConvert.DeserializeObject<OutboundCallerIdResponse>(result);

            // A missing "value" array in the body yields an empty list rather than a null.
            outboundCallerIds.AddRange(resultObject.Value ?? new List<OutboundCallerId>());

            return outboundCallerIds;
        }

        /// <summary>
        /// Staff search by name, capped at 7 results by $top; the term is escaped before it goes
        /// into the function call.
        /// </summary>
        public async Task<List<Models.Person>> EmployeeSearch(string searchTerm, CancellationToken ct = default)
        {
            var people = new List<Models.Person>();

            var token = await _jwtTokenManager.GetAccessTokenAsync();
            if (token == null)
            {
                throw new ExpiredRefreshTokenException();
            }

            var httpRequest = (HttpWebRequest)WebRequest.Create($"{_host}/People/Default.EmployeeSearch(searchTerm='{EscapeODataString(searchTerm)}')?$top=7");
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "GET";
            httpRequest.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {token}");
            httpRequest.Headers.Add("X-LGAppName", "CallManager");

            using var httpResponse = await httpRequest.GetResponseAsync(ct);

            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                return people;
            }

            using var streamReader = new StreamReader(httpResponse.GetResponseStream());
            var result = await streamReader.ReadToEndAsync();

            var resultObject = JsonConvert.DeserializeObject<PeopleResponse>(result);

            people.AddRange(resultObject.Value ?? new List<Models.Person>());

            return people;
        }

        /// <summary>
        /// Staff lookup by incoming phone number, capped at 5 results.
        /// </summary>
        public async Task<List<Models.Person>> CallerIdLookupLgDirectory(string number, CancellationToken ct = default)
        {
            var people = new List<Models.Person>();

            var token = await _jwtTokenManager.GetAccessTokenAsync();
            if (token == null)
            {
                throw new ExpiredRefreshTokenException();
            }

            var httpRequest = (HttpWebRequest)WebRequest.Create($"{_host}/People/Default.EmployeeCallerIdLookup(phoneNumber='{EscapeODataString(number)}')?$top=5");
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "GET";
            httpRequest.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {token}");
            httpRequest.Headers.Add("X-LGAppName", "CallManager");

            using var httpResponse = await httpRequest.GetResponseAsync(ct);

            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                return people;
            }

            using var streamReader = new StreamReader(httpResponse.GetResponseStream());
            var result = await streamReader.ReadToEndAsync();

            var resultObject = JsonConvert.DeserializeObject<PeopleResponse>(result);

            people.AddRange(resultObject.Value ?? new List<Models.Person>());

            return people;
        }

        /// <summary>
        /// Agency-management client lookup by incoming phone number, capped at 5 results.
        /// </summary>
        public async Task<List<CallManagerAmsClientPhoneNumberDto>> CallerIdLookupAms360(string number, CancellationToken ct = default)
        {
            var people = new List<CallManagerAmsClientPhoneNumberDto>();

            var token = await _jwtTokenManager.GetAccessTokenAsync();
            if (token == null)
            {
                throw new ExpiredRefreshTokenException();
            }

            var httpRequest = (HttpWebRequest)WebRequest.Create($"{_host}/People/Default.AmsClientCallerIdLookup(phoneNumber='{EscapeODataString(number)}')?$top=5");
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "GET";
            httpRequest.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {token}");
            httpRequest.Headers.Add("X-LGAppName", "CallManager");

            using var httpResponse = await httpRequest.GetResponseAsync(ct);

            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                return people;
            }

            using var streamReader = new StreamReader(httpResponse.GetResponseStream());
            var result = await streamReader.ReadToEndAsync();

            var resultObject = JsonConvert.DeserializeObject<CallerIdLookupAms360Response>(result);

            people.AddRange(resultObject.Value ?? new List<CallManagerAmsClientPhoneNumberDto>());

            return people;
        }

        /// <summary>
        /// Agency-management client search by name, capped at 7 results.
        /// </summary>
        public async Task<List<AmsClientSearchDto>> Ams360ClientSearch(string searchTerm, CancellationToken ct = default)
        {
            var people = new List<AmsClientSearchDto>();

            var token = await _jwtTokenManager.GetAccessTokenAsync();
            if (token == null)
            {
                throw new ExpiredRefreshTokenException();
            }

            var httpRequest = (HttpWebRequest)WebRequest.Create($"{_host}/People/Default.AmsClientSearch(searchTerm='{EscapeODataString(searchTerm)}')?$top=7");
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "GET";
            httpRequest.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {token}");
            httpRequest.Headers.Add("X-LGAppName", "CallManager");

            using var httpResponse = await httpRequest.GetResponseAsync(ct);

            if (httpResponse.StatusCode != HttpStatusCode.OK)
            {
                return people;
            }

            using var streamReader = new StreamReader(httpResponse.GetResponseStream());
            var result = await streamReader.ReadToEndAsync();

            var resultObject = JsonConvert.DeserializeObject<AmsClientSearchResponse>(result);

            people.AddRange(resultObject.Value ?? new List<AmsClientSearchDto>());

            return people;
        }

        /// <summary>
        /// Marks the refresh token behind the current access token as revoked; returns quietly when
        /// there is no valid token or no RefreshTokenId claim.
        /// </summary>
        public async Task RevokeToken(CancellationToken ct = default)
        {
            var token = await _jwtTokenManager.GetAccessTokenAsync();
            if (token == null)
            {
                return;
            }

            // The id comes from the RefreshTokenId claim of a freshly validated access token; the
            // ?. chain makes any missing step give null.
            var tokenId = _jwtTokenManager?
                .ValidateToken(await _jwtTokenManager.GetAccessTokenAsync())?
                .Claims?
                .FirstOrDefault(x => x.Type == "RefreshTokenId")?
                .Value;

            if (tokenId == null)
            {
                return;
            }

            // Sends the current UTC time with milliseconds and a Z suffix, e.g.
            // 2000-01-02T03:04:05.678Z, as the revoked date.
            var jsonPayload = $"{{RevokedDate: '{DateTimeOffset.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)}'}}";
            using var patchRequest = new HttpRequestMessage(new HttpMethod("PATCH"), $"{_host}/RefreshTokens({tokenId})");
            patchRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // This call carries a different app name header from the lookup calls above.
            patchRequest.Headers.Add("X-LGAppName", "AccountsV2");
            patchRequest.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            // The response is not checked, so a failed revoke raises no error here.
            await HttpClient.SendAsync(patchRequest, ct);
        }
    }
}
