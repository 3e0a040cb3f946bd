/*
 * Holds the client's login state and saves it to User.json through ConfigManager. Instance loads
 * the saved state on first use, or starts empty if nothing loads. GetLoginUrl and
 * GetLoginCallbackUrl carry the same LoginGuid, so GetLoginCallback asks the server for the token
 * tied to that login and stores it together with LoginDate. GetAuthInfo exchanges the stored token
 * for a new AuthResult. IsLogin needs both a LoginDate and a token, and each successful change is
 * saved at once.
 */
using CheckLib;
using Checker.Lib.Config;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Checker.Lib
{
    public class User
    {
        private static User? instance;

        /// <summary>
        /// Sent as the ClientId query parameter and copied into every request by
        /// CheckerApi.FillCheckRequest.
        /// </summary>
        public string ClientId = ConstDefine.ProductName;
        public DateTime? LoginDate { get; set; }
        public AuthResult? AuthResult { get; set; }

        /// <summary>
        /// A new value is made for every User object, and JsonIgnore keeps it out of
        /// System.Text.Json output.
        /// </summary>
        [JsonIgnore]
        public string LoginGuid { get; } = Guid.NewGuid().ToString();

        public string? ClientVer
        {
            get
            {
                try
                {
                    // Returns the version of the assembly running this code, or null if it has
                    // none or reading it fails.
                    return Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();
                }
                catch (Exception e)
                {
                    Logger.Instance.LogException(e);
                    return null;
                }
            }
        }

        public static User Instance
        {
            get
            {
                // Loading is tried only while no instance exists. If loading yields null, an empty
                // User is used, so the getter never returns null.
                if (instance == null)
                {
                    instance = ConfigManager.Instance.LoadUserSetting<User>("User.json");
                }
                if (instance == null)
                {
                    instance = new User();
                }
                return instance;
            }
        }
        public void Save()
        {
            ConfigManager.Instance.SaveUserSetting("User.json", this);
        }

        public string GetLoginUrl()
        {
            return ConstDefine.UrlLogin + "?Guid=" + LoginGuid;
        }
        //token 값을 제조회 하기위해 호출하는 url
        public string GetLoginCallbackUrl()
        {
            // Because of nameof, the key is the literal ClientId, giving
            // {UrlLoginCallback}?Guid=<LoginGuid>&ClientId=<ClientId>.
            return $"{ConstDefine.UrlLoginCallback}?Guid={LoginGuid}&{nameof(ClientId)}={ClientId}";
        }

        //token 값을 제조회
        public async Task<CheckResponse<AuthResult>?> GetAuthInfo()
        {
            try
            {
                string url = ConstDefine.UrlGetAuthInfo;
                AuthParam authParam = new AuthParam();
                authParam.AccessToken = this.AuthResult?.AccessToken;

                // With no stored token, no request is sent and the caller gets a LoginAgain error
                // instead of null.
                if (string.IsNullOrEmpty(authParam.AccessToken))
                {
                    return new CheckResponse<AuthResult>
                    {
                        Error = CheckErrorMessage.LoginAgain,
                    };
                }

                HttpClient httpClient = new HttpClient();
                var response = await httpClient.PostAsJsonAsync(url, authParam);
                // A failed status, a null body or any exception all end in null, so null means the
                // server gave no usable answer.
                if (response.IsSuccessStatusCode)
                {
                    var responseData = await response.Content.ReadFromJsonAsync<CheckResponse<AuthResult>>();

                    if (responseData != null)
                    {
                        // The response is returned even when it carries an error, but state is
                        // changed and saved only on success.
                        if (responseData.Error.IsNoError() && responseData.ReturnValue != null)
                        {
                            this.AuthResult = responseData.ReturnValue;
                            this.Save();
                        }
                        return responseData;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogException(e);
            }
            return null;
        }

        public async Task<CheckResponse<AuthResult>?> GetLoginCallback()
        {
            try
            {
                var url = GetLoginCallbackUrl();
                HttpClient httpClient = new HttpClient();
                var response = await httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    string? responseBody = await response.Content.ReadAsStringAsync();
                    Logger.Instance.LogError(responseBody);
                    return null;
                }

                var responseData = await response.Content.ReadFromJsonAsync<CheckResponse<AuthResult>>();
                if (responseData != null)
                {
                    if (responseData.Error.IsNoError() && responseData.ReturnValue != null)
                    {
                        this.AuthResult = responseData.ReturnValue;
                        // Unlike GetAuthInfo, a fresh login also sets LoginDate, which IsLogin
                        // requires.
                        this.LoginDate = DateTime.Now;
                        this.Save();
                    }
                    return responseData;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogException(e);
            }
            return null;
        }

        public void Logout()
        {
            // Clearing both fields makes IsLogin false, and saving keeps it false after a reload.
            LoginDate = null;
            AuthResult = null;
            Save();
        }

        public string GetDashboardUrl()
        {
            return ConstDefine.UrlDashboard ?? "";
        }

        public bool IsLogin()
        {
            // A token alone is not enough: a state with an AuthResult but no LoginDate counts as
            // logged out.
            if (LoginDate == null || string.IsNullOrEmpty(this.AuthResult?.AccessToken))
            {
                return false;
            }
            return true;
        }
    }
}
