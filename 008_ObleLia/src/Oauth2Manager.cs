/*
 * Runs a desktop OAuth2 authorization-code sign-in: a local HTTP listener on port 8888 catches the
 * browser's redirect, and the code it carries is exchanged at the token address. RequestAccessCode
 * drives the flow and calls ReturnPageToUser to answer the browser before reading the code. It
 * then passes the code to RequestAccessToken, which sends the POST built by AuthWebRequest and
 * returns the raw response body. Each stage returns null when the listener can't start or the
 * redirect has no code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using AsteriskCallManagerPluginAPI;
using Newtonsoft.Json;
using ObleLia.Settings;

namespace ObleLia
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Class for oauth2 functions
    /// </summary>
    public partial class Oauth2Manager
    {
        /// <summary>
        /// Requests the access code from Solvodor AMS Id server.
        /// </summary>
        /// <returns></returns>
        public static async Task<string> RequestAccessCode()
        {
            HttpListener httpListener = new HttpListener();
            string redirectURI = "http://127.0.0.1:8888/response/";
            // The same URI serves as the listener prefix and as redirect_uri in both requests, so
            // the token exchange names the address the authorize step redirected to.
            httpListener.Prefixes.Add(redirectURI);

            try
            {
                httpListener.Start();
            }
            catch
            {
                redirectURI = "http://localhost:8888/response/";
                httpListener.Prefixes.Add(redirectURI);
                try
                {
                    httpListener.Start();
                }
                catch (Exception ex)
                {
                    MasterLogger.LogError("Auth Failed to open a listener" + ex.ToString());
                    return null;
                }
            }

            // The browser signs the user in at the authorize address, which then sends it to the
            // listener with the code.
            var settings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            try
            {
                // A browser that fails to open is only logged; the flow still goes on to wait on
                // the listener.
                Process.Start(new ProcessStartInfo($"{settings.AuthorizeAddress}?response_type=code&redirect_uri={Uri.EscapeDataString(redirectURI)}") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MasterLogger.LogError("Auth Failed to open the browser" + ex.ToString());
            }
            // Completes on the first request to a registered prefix; no timeout is set, so the
            // await lasts until one arrives.
            Task<HttpListenerContext> contextReceived = httpListener.GetContextAsync();
            await contextReceived;
            if (contextReceived.IsCompleted)
            {
                var context = contextReceived.Result;
                HttpListenerRequest request = context.Request;

                // The page is sent and the port freed before the query is read, so the browser
                // gets the same page even when no code came back.
                HttpListenerResponse response = await ReturnPageToUser(context);
                response.Close();
                httpListener.Stop();

                // For a redirect to /response/?code=abc this is "abc"; without a code parameter
                // the sign-in ends with null.
                string code = request.QueryString["code"];
                if (code == null) return null;
                return await RequestAccessToken(code, redirectURI);

            }
            return null;
        }

        private static async Task<string> RequestAccessToken(string code, string redirectURI)
        {
            // The request body is already written by AuthWebRequest; only the response is read
            // here.
            var request = await AuthWebRequest(code, redirectURI, "authorization_code");

            // GET THE RESPONSE
            string responseString = string.Empty;
            WebResponse response = null;
            Task<WebResponse> responseTask;
            responseTask = request.GetResponseAsync();
            await responseTask;
            if (responseTask.IsCompleted)
            {
                response = responseTask.Result;
                using Stream stream = response.GetResponseStream();
                using StreamReader reader = new StreamReader(stream);
                responseString = await reader.ReadToEndAsync();
            }

            // CLOSE THE RESPONSE
            response.Close();
            // The body is returned unparsed; AuthWebRequest's summary says it carries the refresh
            // token.
            return responseString;
        }

        private static async Task<HttpListenerResponse> ReturnPageToUser(HttpListenerContext context)
        {
            // ContentLength64 must be the UTF-8 byte count, not the character count of the HTML.
            var buffer = Encoding.UTF8.GetBytes(OAuthSuccessPage.HTML);
            var response = context.Response;
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = buffer.Length;
            await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
            return response;
        }

        /// <summary>
        /// Posts the code to the token address as JSON; the answer is the refresh token.
        /// </summary>
        private static async Task<WebRequest> AuthWebRequest(string code, string redirectUri, string grantType)
        {
            var settings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
            var request = WebRequest.Create(settings.TokenAddress);
            request.ContentType = "application/json";
            request.Method = "POST";
            // Disposing the writer flushes and closes the request stream, which must happen before
            // the caller asks for the response.
            await using var streamWriter = new StreamWriter(await request.GetRequestStreamAsync());
            await streamWriter.WriteAsync(JsonConvert.SerializeObject(new
            {
                grant_type = grantType,
                code,
                redirect_uri = redirectUri
            }));
            return request;
        }
    }
}
