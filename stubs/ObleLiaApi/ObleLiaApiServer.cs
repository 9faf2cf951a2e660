// Stand-in for the services behind the ObleLia plug-in: the OAuth sign-in host (authorize, token)
// and the data API (People functions, OutboundCallerIds, RefreshTokens). HTTP on 127.0.0.1. It
// signs its RS256 access tokens with its own key and answers from the people, clients (with their
// policies) and outbound caller IDs of a JSON file:
// {"People": [...], "Clients": [...], "OutboundCallerIds": [...]}. The first person signs in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ObleLiaApi
{
    public class ObleLiaApiServer : IDisposable
    {
        /// <summary>
        /// The issuer and audience that the plug-in expects in its access tokens.
        /// </summary>
        public const string Issuer = "https://oauth2.callmanager.example/";

        private class RefreshToken
        {
            public long Id;
            public JsonObject Person;
            public string RevokedDate;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly RSA _key;
        private readonly JsonObject _data;
        private readonly Dictionary<string, (JsonObject Person, string RedirectUri)> _codes = new();
        private readonly Dictionary<string, RefreshToken> _refreshTokens = new();

        public ObleLiaApiServer(string dataFile, int port, RSA key)
        {
            _data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            _key = key;
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
        }

        public string Address { get; }

        /// <summary>
        /// The key the plug-in's settings need to check the access tokens.
        /// </summary>
        public string PublicKeyXml => _key.ToXmlString(false);

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Handle(context);
                }
            });
        }

        public void Dispose() => _listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.RawUrl.Split('?')[0];
                if (request.HttpMethod == "GET" && path == "/authorize")
                {
                    Authorize(request, response);
                }
                else if (request.HttpMethod == "POST" && path == "/token")
                {
                    Token(JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd()), response);
                }
                else if (ValidateAccessToken(request.Headers["Authorization"]) is not { } claims)
                {
                    response.StatusCode = 401;
                }
                else if (request.HttpMethod == "GET" && path == "/OutboundCallerIds")
                {
                    Write(response, new JsonObject { ["value"] = _data["OutboundCallerIds"]?.DeepClone() ?? new JsonArray() });
                }
                else if (request.HttpMethod == "GET" && Regex.Match(path, @"^/People/Default\.(\w+)\(\w+='(.*)'\)$") is { Success: true } call)
                {
                    var top = int.TryParse(request.QueryString["$top"], out var t) ? t : int.MaxValue;
                    var argument = Uri.UnescapeDataString(call.Groups[2].Value).Replace("''", "'");
                    var found = People(call.Groups[1].Value, argument);
                    if (found == null)
                        response.StatusCode = 404;
                    else
                        Write(response, new JsonObject { ["value"] = new JsonArray(found.Take(top).Select(o => o.DeepClone()).ToArray()) });
                }
                else if (request.HttpMethod == "PATCH" && Regex.Match(path, @"^/RefreshTokens\((\d+)\)$") is { Success: true } revoke)
                {
                    // The plug-in sends {RevokedDate: '...'}, which is not strict JSON.
                    var body = new StreamReader(request.InputStream).ReadToEnd();
                    var token = _refreshTokens.Values.FirstOrDefault(o => o.Id == long.Parse(revoke.Groups[1].Value));
                    if (token == null || token.Person["PersonId"]?.ToString() != claims["PersonId"]?.ToString())
                        response.StatusCode = 404;
                    else
                    {
                        token.RevokedDate = Regex.Match(body, @"RevokedDate\W+([^'""]+)").Groups[1].Value;
                        response.StatusCode = 204;
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = 400;
                Console.Error.WriteLine(ex.Message);
            }
            response.Close();
        }

        /// <summary>
        /// Signs in the first person and sends the browser back to the plug-in's listener with a
        /// one-time code.
        /// </summary>
        private void Authorize(HttpListenerRequest request, HttpListenerResponse response)
        {
            var redirectUri = request.QueryString["redirect_uri"];
            var person = _data["People"]?.AsArray().FirstOrDefault()?.AsObject();
            if (request.QueryString["response_type"] != "code" || string.IsNullOrEmpty(redirectUri) || person == null)
            {
                response.StatusCode = 400;
                return;
            }
            var code = RandomString();
            _codes[code] = (person, redirectUri);
            response.Redirect($"{redirectUri}?code={code}");
        }

        /// <summary>
        /// A code (grant_type authorization_code) is traded for a refresh token, sent as the bare
        /// body; a refresh token for {"access_token": ...}.
        /// </summary>
        private void Token(JsonNode body, HttpListenerResponse response)
        {
            if ((string)body["grant_type"] == "authorization_code")
            {
                var code = (string)body["code"] ?? "";
                if (!_codes.Remove(code, out var grant) || grant.RedirectUri != (string)body["redirect_uri"])
                {
                    Write(response, new JsonObject { ["error"] = "invalid_grant" }, 400);
                    return;
                }
                var refreshToken = RandomString();
                _refreshTokens[refreshToken] = new RefreshToken { Id = _refreshTokens.Count + 1, Person = grant.Person };
                var bytes = Encoding.UTF8.GetBytes(refreshToken);
                response.ContentType = "text/plain";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            if (!_refreshTokens.TryGetValue((string)body["refresh_token"] ?? "", out var token) || token.RevokedDate != null)
            {
                Write(response, new JsonObject { ["error"] = "invalid_grant" }, 400);
                return;
            }
            Write(response, new JsonObject { ["access_token"] = AccessToken(token) });
        }

        private string AccessToken(RefreshToken token)
        {
            var person = token.Person;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var payload = new JsonObject
            {
                ["iss"] = Issuer,
                ["aud"] = Issuer,
                ["iat"] = now,
                ["exp"] = now + 3600,
                ["unique_name"] = $"{person["FirstName"]} {person["LastName"]}".Trim(),
                ["Name"] = $"{person["FirstName"]} {person["LastName"]}".Trim(),
                ["FirstName"] = person["FirstName"]?.ToString(),
                ["PersonId"] = person["PersonId"]?.ToString(),
                ["email"] = person["Email"]?.ToString(),
                ["RefreshTokenId"] = token.Id.ToString()
            };
            var signed = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")) + "." +
                         Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            return signed + "." + Base64Url(_key.SignData(Encoding.UTF8.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        /// The claims of a bearer access token that this server signed and that has not expired;
        /// null otherwise.
        /// </summary>
        private JsonNode ValidateAccessToken(string authorization)
        {
            var parts = (authorization ?? "").Replace("Bearer ", "").Split('.');
            if (parts.Length != 3 || !_key.VerifyData(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]),
                    FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return null;
            var claims = JsonNode.Parse(FromBase64Url(parts[1]));
            return (long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }

        /// <summary>
        /// The People functions: employees or clients by search term (every word in a name,
        /// e-mail, company or agency) or by phone number (digits; the last 10 when both have 10).
        /// </summary>
        private IEnumerable<JsonObject> People(string function, string argument)
        {
            var people = _data["People"]?.AsArray().Select(o => o.AsObject()) ?? [];
            var clients = _data["Clients"]?.AsArray().Select(o => o.AsObject()) ?? [];
            string[] personPhones = ["HomePhone", "WorkPhone", "MobilePhone", "Extension"];
            string[] clientPhones = ["HomePhone", "WorkPhone", "MarinePhone", "PagerPhone", "OtherPhone"];
            switch (function)
            {
                case "EmployeeSearch":
                    return people.Where(o => Matches(o, argument, "FirstName", "LastName", "Email", "CompanyName"));
                case "AmsClientSearch":
                    return clients.Where(o => Matches(o, argument, "FirstName", "LastName", "Email", "CompanyName", "AgencyName"));
                case "EmployeeCallerIdLookup":
                    return people.Where(o => personPhones.Any(p => SameNumber(o[p]?.ToString(), argument)));
                case "AmsClientCallerIdLookup":
                    return clients.Where(o => clientPhones.Any(p => SameNumber(o[p]?.ToString(), argument)))
                        .Select(o =>
                        {
                            var client = o.DeepClone().AsObject();
                            client["Policies"] ??= new JsonArray();
                            return client;
                        });
                default:
                    return null;
            }
        }

        private static bool Matches(JsonObject o, string term, params string[] fields)
        {
            var text = string.Join(" ", fields.Select(f => o[f]?.ToString()));
            return term.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .All(word => text.Contains(word, StringComparison.OrdinalIgnoreCase));
        }

        private static bool SameNumber(string number, string callerId)
        {
            var a = new string((number ?? "").Where(char.IsAsciiDigit).ToArray());
            var b = new string((callerId ?? "").Where(char.IsAsciiDigit).ToArray());
            if (a.Length >= 10 && b.Length >= 10)
                return a[^10..] == b[^10..];
            return a.Length > 0 && a == b;
        }

        private static void Write(HttpListenerResponse response, JsonNode body, int status = 200)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static string RandomString() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

        private static string Base64Url(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }
    }
}
