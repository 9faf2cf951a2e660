/*
 * Holds a user's access and refresh tokens, hands out a usable access token, and validates JWTs
 * against _publicKey. GetAccessTokenAsync returns the cached access token while it has time left.
 * It renews the token from Users/GenerateToken when it is close to expiry, and clears both tokens
 * once it has expired. The refresh token is persisted in encrypted form through SetRefreshToken,
 * while the access token lives only in memory.
 */
using ObleLia.Json;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace ObleLia
{
    public partial class JwtTokenManager
    {
        public async Task<string?> GetAccessTokenAsync()
        {
            // The semaphore makes concurrent callers wait their turn. It is released in the
            // finally block even when the renewal request throws.
            await _refreshTokenSemaphoreSlim.WaitAsync();
            try
            {
                if (string.IsNullOrEmpty(_refreshToken)) return null;
                var secondsToExpire = JwtHelper.SecondsToExpireToken(_accessToken);

                // Say _tokenRefreshBuffer were 60. With 90 seconds left, the cached token is
                // returned; with 30 left, it is renewed below; at -5 it has expired, and both
                // tokens are cleared.
                if (secondsToExpire >= _tokenRefreshBuffer)
                    return _accessToken;

                if (secondsToExpire < 0)
                {
                    ClearTokens();
                    return null;
                }

                var req = (HttpWebRequest)WebRequest.Create($"{_endpoint}Users/GenerateToken");
                req.Method = "POST";
                req.ContentType = "application/json";

                // A Basic credential is added only when _credsOverride is set; otherwise the
                // refresh token in the body is the only credential sent.
                if (!string.IsNullOrEmpty(_credsOverride))
                    req.Headers.Add(HttpRequestHeader.Authorization, $"Basic {_credsOverride}");

                using var stream = await req.GetRequestStreamAsync();
                using var sw = new StreamWriter(stream);
                await sw.WriteAsync(JsonSerializer.Serialize(new
                {
                    refreshToken = _refreshToken,
                }));
                await sw.FlushAsync();

                // This is HttpWebRequest's own parameterless overload, so this request cannot be
                // cancelled.
                using var res = await req.GetResponseAsync();
                await using var resStream = res.GetResponseStream();
                using var sr = new StreamReader(resStream);

                var resString = await sr.ReadToEndAsync();
                var tokens = JsonSerializer.Deserialize<GenerateTokenResponse>(resString);

                // Each token is replaced only when the response carries one. A new refresh token
                // is persisted as well as kept in memory.
                if (!string.IsNullOrEmpty(tokens.RefreshToken)) SetRefreshToken(tokens.RefreshToken);
                if (!string.IsNullOrEmpty(tokens.AccessToken)) SetAccessToken(tokens.AccessToken);

                return _accessToken;
            }
            finally
            {
                _refreshTokenSemaphoreSlim.Release();
            }
        }

        public ClaimsPrincipal? ValidateToken(string jwtToken)
        {
            if (string.IsNullOrEmpty(jwtToken))
            {
                return null;
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            try
            {
                var validationParams = new TokenValidationParameters
                {
                    ValidIssuer = _endpoint,
                    ValidAudience = _endpoint,
                    IssuerSigningKey = _publicKey
                };
                // Issuer and audience must both equal _endpoint, and the signature must verify
                // against _publicKey. Any exception thrown during validation is caught and
                // reported as null.
                var principal = tokenHandler.ValidateToken(jwtToken, validationParams, out var rawValidatedToken);
                return principal;
            }
            catch
            {
                return null;
            }
        }

        public void SetRefreshToken(string refreshToken)
        {
            var jwtService = new Service.JwtTokenManager();
            // The token is stored encrypted before the field changes. ClearTokens relies on this
            // to persist an empty refresh token, after which GetAccessTokenAsync returns null.
            SettingsEncryption.StoreSetting(Setting.RefreshToken, jwtService.Encrypt(refreshToken));
            _refreshToken = refreshToken;
        }

        public void ClearTokens()
        {
            SetRefreshToken(string.Empty);
            _accessToken = string.Empty;
        }

        public void SetAccessToken(string token)
        {
            _accessToken = token;
        }
    }
}
