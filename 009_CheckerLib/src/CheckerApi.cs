/*
 * Sends text-check requests to the server over HTTP and helps build request bodies. The single
 * shared instance keeps one CancellationTokenSource, so each new CheckTextAsync call cancels any
 * check still running and only the latest one can return a result. FillCheckRequest fills request
 * fields from User.Instance and from the static HostId and HostVer. A missing login or a failed
 * HTTP status is thrown to the caller, while a cancelled check returns null.
 */
using CheckLib;
using Checker.Lib.Config;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Checker.Lib
{
    public class CheckerApi
    {
        /// <summary>
        /// The constructor is private, so this is the only instance and its token source is shared
        /// by all callers.
        /// </summary>
        public static CheckerApi Instance { get; } = new();

        /// <summary>
        /// Copied into every request by FillCheckRequest and stays null until the host sets it.
        /// </summary>
        public static string HostId { get; set; }
        public static string HostVer { get; set; }

        public CancellationTokenSource CancellationTokenSource;

        private CheckerApi()
        {
            CancellationTokenSource = new CancellationTokenSource();
        }

        public async Task<CheckResponse<AllCheckResult>?> CheckTextAsync(string text, CommandName[] fixTypes)
        {
            // Blank input returns null at once and leaves any running check untouched.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Cancelling the old source makes the earlier call's pending await throw
            // OperationCanceledException, which that call logs before returning null. The null
            // check covers a prior Cancel().
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }
            CancellationTokenSource = new CancellationTokenSource();
            var token = CancellationTokenSource.Token;

            try
            {
                // Only OperationCanceledException is caught below, so this exception and the
                // HTTP-status one reach the caller.
                if (!User.Instance.IsLogin())
                {
                    throw new Exception("로그인 되지 않음");
                }

                var checkRequest = new CheckRequest();
                CheckerApi.FillCheckRequest(checkRequest);
                checkRequest.Text = text;
                checkRequest.CheckCommandNames = fixTypes;

                using HttpClient httpClient = new HttpClient();

                using var response = await httpClient.PostAsJsonAsync(ConstDefine.UrlCheck, checkRequest, token);
                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync(token);
                    throw new Exception($"HttpStatus : {response.StatusCode}, {content}");
                }

                var json = await response.Content.ReadAsStringAsync(token);
                if (!string.IsNullOrEmpty(json))
                {
                    return CheckJson.Deserialize<CheckResponse<AllCheckResult>>(json);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Instance.LogInfo("CancellationTokenSource Canceled");
            }
            return null;
        }

        public void Cancel()
        {
            // Clearing the field makes the next CheckTextAsync skip cancelling and just create a
            // new source.
            CancellationTokenSource?.Cancel();
            CancellationTokenSource = null;
        }

        public static JsonContent GetHttpContent(object contentData)
        {   
            return JsonContent.Create(contentData, mediaType: null, options: new JsonSerializerOptions());
        }

        public static FormUrlEncodedContent GetHttpContentForm(object contentData)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Only properties with a JsonPropertyName and a non-null value become form fields. Two
            // properties with the same JSON name would make Dictionary.Add throw.
            foreach (var prop in contentData.GetType().GetProperties())
            {
                string key = prop.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name;
                string value = prop.GetValue(contentData)?.ToString();
                if (key != null && value != null)
                {
                    dic.Add(key, value);
                }
            }

            return new FormUrlEncodedContent(dic);
        }


        public static void FillCheckRequest(RequestBase checkRequest)
        {
            checkRequest.AccessToken = User.Instance.AuthResult?.AccessToken;
            checkRequest.ClientId = User.Instance.ClientId;
            checkRequest.ClientVer = User.Instance.ClientVer;
            checkRequest.HostId = CheckerApi.HostId;
            checkRequest.HostVer = CheckerApi.HostVer;
            try
            {
                // This replaces the ClientVer just copied from User. If reading the version
                // throws, the User value is kept.
                checkRequest.ClientVer = Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();
            }
            catch (Exception e)
            {
                Logger.Instance.LogException(e);
                return;
            }
        }
    }
}
