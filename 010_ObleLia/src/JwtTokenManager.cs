/*
 * Keeps a refresh token and a cached access token, and hands out the cached one while it validates
 * against the issuer's RSA public key. Otherwise it posts the refresh token to the token address
 * and validates what comes back. Each fetch reloads Settings first, so the signing key and service
 * addresses follow the stored plug-in settings. Failures at any step give null rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IdentityModel.Tokens.Jwt;
using AsteriskCallManagerPluginAPI;
using ObleLia.Settings;

namespace ObleLia
{
    public class JwtTokenManager
    {
        private string _refreshToken;
        private string _accessToken;

        /// <summary>
        /// The services' addresses and the token issuer's key, read again from the plug-in's
        /// settings each time an access token is fetched.
        /// </summary>
        public LgAuthenticationSettings Settings { get; private set; } = new LgAuthenticationSettings();

        public JwtTokenManager()
        {
            _refreshToken = string.Empty;
            _accessToken = string.Empty;
        }

        /// <summary>
        /// Returns the cached token while it validates; otherwise it fetches a new one and returns
        /// it only if that also validates, else null. The data client treats null as an expired
        /// refresh token.
        /// </summary>
        public async Task<string> GetAccessTokenAsync()
        {
            if (!string.IsNullOrWhiteSpace(_accessToken))
            {
                if (ValidateToken(_accessToken) != null)
                {
                    return _accessToken;
                }
            }

            // The cache is overwritten even when the fetch fails, so a null here makes the next
            // call fetch again.
            _accessToken = await GetAccessTokenAsync(_refreshToken);

            return ValidateToken(_accessToken) != null ? _accessToken : null;
        }

        /// <summary>
        /// Gives null for a null token or any failed check, such as a bad signature, issuer or
        /// audience, expiry beyond the 20-second skew, or an unreadable key. Tokens without an
        /// expiry pass.
        /// </summary>
        public ClaimsPrincipal ValidateToken(string jwtToken)
        {
            if (jwtToken == null)
            {
                return null;
            }

            try
            {
                var publicKeyProvider = new System.Security.Cryptography.RSACryptoServiceProvider();
                publicKeyProvider.FromXmlString(Settings.TokenPublicKey);
                var validationParameters = new TokenValidationParameters
                {
                    // The claims keep the names the token gives them, e.g. "email".
                    NameClaimType = "unique_name",
                    RequireExpirationTime = false,
                    ValidAudience = "https://oauth2.callmanager.example/",
                    ValidIssuer = "https://oauth2.callmanager.example/",
                    IssuerSigningKeyResolver = (token, securityToken, keyIdentifier, validationParameters) =>
                    {
                        return new List<SecurityKey>{new RsaSecurityKey(publicKeyProvider)};
                    },
                    ClockSkew = TimeSpan.FromSeconds(20)
                };

                // Only the principal is kept; the parsed token is discarded.
                return new JwtSecurityTokenHandler {MapInboundClaims = false}.ValidateToken(jwtToken, validationParameters, out _);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the refresh token as a JSON body with a refresh_token field. It returns the
        /// response's access_token field, or null if that field is missing or any step throws.
        /// </summary>
        private async Task<string> GetAccessTokenAsync(string refreshToken)
        {
            try
            {
                Settings = await AppSetting.LoadSettingAsync<LgAuthenticationSettings>();
                var request = (HttpWebRequest)WebRequest.Create(Settings.TokenAddress);
                request.ContentType = "application/json";
                request.Method = "POST";

                await using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    var json = JsonConvert.SerializeObject(new
                    {
                        refresh_token = refreshToken
                    });
                    await streamWriter.WriteAsync(json);
                }

                // Error statuses throw WebException here and end in the catch, which returns null.
                var httpResponse = await request.GetResponseAsync();

                using var streamReader = new StreamReader(httpResponse.GetResponseStream());
                var result = await streamReader.ReadToEndAsync();
                var resultObject = JObject.Parse(result);

                return resultObject["access_token"]?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This takes effect only at the next fetch; a cached access token that still validates
        /// keeps being returned.
        /// </summary>
        public void SetRefreshToken(string refreshToken)
        {
            _refreshToken = refreshToken;
        }

        public void ClearTokens()
        {
            // Empty strings fail the whitespace check, so the next request fetches with an empty
            // refresh token.
            _refreshToken = string.Empty;
            _accessToken = string.Empty;
        }

        /// <summary>
        /// The token is stored unchecked; if it fails validation, the next GetAccessTokenAsync
        /// replaces it.
        /// </summary>
        public void SetAccessToken(string token)
        {
            _accessToken = token;
        }
    }
}
