/*
 * Calls the service's REST API for a logged-in user: five GET lookups (outbound caller IDs,
 * employee search, and caller-ID or client searches on two directories) and a POST that revokes
 * the refresh token. Each GET method gets an access token from _jwtTokenManager, builds an
 * HttpWebRequest on _endpoint with a Bearer header, awaits it through the cancellable
 * GetResponseAsync extension, and deserializes the whole body as a JSON list. RevokeToken sends
 * through the shared _httpClient instead. _endpoint is joined directly to each path, so it must
 * end with a slash.
 */
using ObleLia.Json;
using ObleLia.Model.Api2Client;
using ObleLia.Models;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ObleLia
{
    public partial class Api2Client
    {
        /// <summary>
        /// Returns whatever the body deserializes to, so a JSON body of null yields null. A
        /// non-success status does not produce a result: it surfaces as the WebException that
        /// GetResponseAsync rethrows.
        /// </summary>
        public async Task<List<OutboundCallerId>?> LookupOutBoundIds(CancellationToken ct = default)
        {
            // Fetched before every request, so a token that is close to expiry is renewed here
            // rather than sent as it is.
            var loginToken = await _jwtTokenManager.GetAccessTokenAsync();

            var req = (HttpWebRequest)HttpWebRequest.Create($"{_endpoint}api/OutboundIds");
            req.Method = "GET";
            req.ContentType = "application/json";
            req.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + loginToken);

            // Cancelling ct aborts the request. The three using declarations dispose the response,
            // the stream and the reader when the method returns.
            using var res = await req.GetResponseAsync(ct);
            using var resStream = res.GetResponseStream();
            using var sr = new StreamReader(resStream);

            var resString = await sr.ReadToEndAsync();
            // Default JsonSerializer options are used, so JSON property names must match the DTO's
            // names or attributes exactly, including case.
            var result = JsonSerializer.Deserialize<List<OutboundCallerId>>(resString);

            return result;
        }

        public async Task<List<Person>> EmployeeSearch(string searchTerm, CancellationToken ct = default)
        {
            var loginToken = await _jwtTokenManager.GetAccessTokenAsync();

            // UrlEncode keeps the term intact in the query string. A space becomes '+', so "a b"
            // is sent as searchTerm=a+b.
            var req = (HttpWebRequest)HttpWebRequest.Create($"{_endpoint}api/EmployeeSearch?searchTerm={HttpUtility.UrlEncode(searchTerm)}");
            req.Method = "GET";
            req.ContentType = "application/json";
            req.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + loginToken);

            using var res = await req.GetResponseAsync(ct);
            using var resStream = res.GetResponseStream();
            using var sr = new StreamReader(resStream);

            var resString = await sr.ReadToEndAsync();
            var result = JsonSerializer.Deserialize<List<Person>>(resString);

            return result;
        }

        public async Task<List<Person>> CallerIdLookupLgDirectory(string number, CancellationToken ct = default)
        {
            var loginToken = await _jwtTokenManager.GetAccessTokenAsync();

            // The number is encoded too, so a leading '+' becomes %2B and the server does not read
            // it as a space.
            var req = (HttpWebRequest)HttpWebRequest.Create($"{_endpoint}api/lgdirectory/callerid?number={HttpUtility.UrlEncode(number)}");
            req.Method = "GET";
            req.ContentType = "application/json";
            req.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + loginToken);

            using var res = await req.GetResponseAsync(ct);
            using var resStream = res.GetResponseStream();
            using var sr = new StreamReader(resStream);

            var resString = await sr.ReadToEndAsync();
            var result = JsonSerializer.Deserialize<List<Person>>(resString);

            return result;
        }

        public async Task<List<CallManagerAmsClientPhoneNumberDto>?> CallerIdLookupAms360(string number, CancellationToken ct = default)
        {
            var loginToken = await _jwtTokenManager.GetAccessTokenAsync();

            // Same request shape as the directory lookup, but on the ams360 route and deserialized
            // to a different DTO list.
            var req = (HttpWebRequest)HttpWebRequest.Create($"{_endpoint}api/ams360/callerid?number={HttpUtility.UrlEncode(number)}");
            req.Method = "GET";
            req.ContentType = "application/json";
            req.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + loginToken);

            using var res = await req.GetResponseAsync(ct);
            using var resStream = res.GetResponseStream();
            using var sr = new StreamReader(resStream);

            var resString = await sr.ReadToEndAsync();
            var result = JsonSerializer.Deserialize<List<CallManagerAmsClientPhoneNumberDto>>(resString);

            return result;
        }

        public async Task<List<AmsClientSearchDto>?> Ams360ClientSearch(string searchTerm, CancellationToken ct = default)
        {
            var loginToken = await _jwtTokenManager.GetAccessTokenAsync();

            var req = (HttpWebRequest)HttpWebRequest.Create($"{_endpoint}api/ams360/search?searchTerm={HttpUtility.UrlEncode(searchTerm)}");
            req.Method = "GET";
            req.ContentType = "application/json";
            req.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + loginToken);

            using var res = await req.GetResponseAsync(ct);
            using var resStream = res.GetResponseStream();
            using var sr = new StreamReader(resStream);

            var resString = await sr.ReadToEndAsync();
            var result = JsonSerializer.Deserialize<List<AmsClientSearchDto>>(resString);

            return result;
        }

        public async Task RevokeToken(CancellationToken ct = default)
        {
            // The access token is fetched first: fetching it may refresh and replace the stored
            // refresh token, and the one revoked must be the one left in use.
            var authToken = await _jwtTokenManager.GetAccessTokenAsync();
            var refreshToken = await _jwtTokenManager.GetRefreshTokenAsync();
            // Unlike the GET methods, this one is sent as an HttpRequestMessage through
            // _httpClient.
            var req = new HttpRequestMessage(HttpMethod.Post, $"{_endpoint}Users/RevokeToken");
            var body = new RevokeTokenRequest(refreshToken);
            req.Content = JsonContent.Create(body, options: JsonSerializeOptions.OptionsIgnoreNull);

            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            // SendAsync does not throw on a non-success status, and the response is disposed
            // unread. The method therefore completes for any status the server returns; only
            // transport failure or cancellation raises an exception.
            using var res = await _httpClient.SendAsync(req, ct);
        }
    }
}
