/*
 * Keeps the client's login state and server endpoints in one shared instance, which is loaded from
 * and saved to ClientConfigManager under the "UserClient" key. GetLoginUrl and GetLoginCallbackUrl
 * both carry the same per-object LoginGuid, so the callback request can be matched to the login
 * started with it. GetLoginCallback stores the returned AuthResult, stamps LoginDate and saves.
 * GetAuthInfo later refreshes AuthResult by posting the stored access token. IsLogin needs both
 * values, and Logout clears both and saves. CommandSetting is a plain holder of a command type and
 * name.
 */
using NLog;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace CheckLib
{
    public class UserClient
    {
        public DateTime? LoginDate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public AuthResult AuthResult { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// JsonIgnore keeps this and the endpoint settings below out of System.Text.Json output. It
        /// is get-only, so its only value is the GUID assigned in the constructor.
        /// </summary>
        [JsonIgnore]
        public string LoginGuid { [MethodImpl(MethodImplOptions.NoInlining)] get; }
        [JsonIgnore]
        public string ClientId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [JsonIgnore]
        public string UrlLogin { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [JsonIgnore]
        public string UrlGetAuthInfo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [JsonIgnore]
        public string UrlLoginCallback { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [JsonIgnore]
        public string UrlDashboard { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [JsonIgnore]
        public string ClientVer { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [JsonIgnore]
        public int TipForMaxCheck { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        private static UserClient _userClient;
        /// <summary>
        /// Built lazily on first access. A failed or null load still yields a usable default
        /// object, so callers never get null.
        /// </summary>
        public static UserClient Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_userClient == null)
                {
                    _userClient = ClientConfigManager.Instance.LoadUserSetting<UserClient>("UserClient");
                }
                if (_userClient == null)
                {
                    _userClient = new UserClient();
                }
                return _userClient;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            ClientConfigManager.Instance.SaveUserSetting("UserClient", this);
        }

        /// <summary>
        /// No escaping is applied. With UrlLogin "a" and LoginGuid "g", the result is
        /// "a?LoginGuid=g".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLoginUrl()
        {
            return UrlLogin + "?LoginGuid=" + LoginGuid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLoginCallbackUrl()
        {
            return $"{UrlLoginCallback}?LoginGuid={LoginGuid}&ClientId={ClientId}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<CheckResponse<AuthResult>> GetAuthInfo()
        {
            var url = UrlGetAuthInfo;
            if (string.IsNullOrEmpty(url))
            {
                return default;
            }
            var authParam = new AuthParam();
            authParam.AccessToken = AuthResult?.AccessToken;
            if (string.IsNullOrEmpty(AuthResult?.AccessToken))
            {
                return new CheckResponse<AuthResult>()
                {
                    Error = CheckErrorMessage.LoginAgain
                };
            }
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.PostAsJsonAsync(url, authParam);
                if (response.IsSuccessStatusCode)
                {
                    var callbackResult = await response.Content.ReadFromJsonAsync<CheckResponse<AuthResult>>();
                    if (callbackResult != null)
                    {
                        // An error response, or one with no value, is passed back while the
                        // current AuthResult is kept.
                        if (!callbackResult.Error.IsNoError() || callbackResult.ReturnValue == null)
                        {
                            return callbackResult;
                        }
                        AuthResult = callbackResult.ReturnValue;
                        Save();
                        return callbackResult;
                    }
                }
            }
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<CheckResponse<AuthResult>> GetLoginCallback()
        {
            try
            {
                var url = GetLoginCallbackUrl();
                var response = await new HttpClient().GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    // The failure body is read and discarded, and the caller just gets null.
                    await response.Content.ReadAsStringAsync();
                    return default;
                }
                var callbackResult = await response.Content.ReadFromJsonAsync<CheckResponse<AuthResult>>();
                if (callbackResult != null)
                {
                    if (!callbackResult.Error.IsNoError() || callbackResult.ReturnValue == null)
                    {
                        return callbackResult;
                    }
                    AuthResult = callbackResult.ReturnValue;
                    // LoginDate is set only here, so IsLogin stays false until a callback
                    // succeeds, even if GetAuthInfo has stored a token.
                    LoginDate = DateTime.Now;
                    Save();
                    return callbackResult;
                }
            }
            catch
            {
            }
            return default;
        }

        /// <summary>
        /// Clears both values that IsLogin checks and persists the cleared state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Logout()
        {
            LoginDate = null;
            AuthResult = null;
            Save();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLogin()
        {
            if (!LoginDate.HasValue)
            {
                return false;
            }
            if (string.IsNullOrEmpty(AuthResult?.AccessToken))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserClient()
        {
            // A new GUID is made per constructed object, which ties the login and callback URLs of
            // this object together.
            LoginGuid = Guid.NewGuid().ToString();
            // Default limit of 2000, which applies when nothing else sets it.
            TipForMaxCheck = 2000;
        }
    }

    public class CommandSetting
    {
        public CommandType CommandType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public CommandName CommandName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommandSetting()
        {
        }
    }
}
