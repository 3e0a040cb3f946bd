/*
 * Sends text to a proofreading service over HTTP through one shared instance and deserializes the
 * findings. FillCheckRequest stamps each request with the user's access token and the client and
 * host identity. HostId, HostVer and UrlCheck must be set, and the user logged in, before
 * CheckTextAsync runs. Each new check cancels the one still in flight, and that earlier call then
 * returns null. The static helpers build JSON or form bodies for other requests.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace CheckLib;

public class CheckerClient
{
    private static readonly CheckerClient instance = new();

    private CheckerClient()
    {
        CancellationTokenSource = new CancellationTokenSource();
    }

    public Logger Logger { get; set; }

    public static CheckerClient Instance => instance;

    public string UrlCheck { get; set; }

    public static string HostId { get; set; }

    public static string HostVer { get; set; }

    /// <summary>
    /// Replaced by each check and set to null by Cancel; cancelling it stops whichever request
    /// currently holds its token.
    /// </summary>
    public CancellationTokenSource CancellationTokenSource;

    /// <summary>
    /// 执行校对
    /// </summary>
    /// <param name="text"></param>
    /// <param name="fixTypes"></param>
    /// <returns></returns>
    public async Task<CheckResponse<AllCheckResult>> CheckTextAsync(string text, CommandName[] fixTypes)
    {
        // Blank text returns null before the token is touched, so an earlier check keeps running.
        if (string.IsNullOrWhiteSpace(text)) { return null; }
        if (CancellationTokenSource != null)
        {
            CancellationTokenSource.Cancel();
        }
        CancellationTokenSource = new CancellationTokenSource();
        // This request keeps its own token: a later Cancel (which clears the field) or a newer
        // check still stops it, and never hands it another request's token.
        var token = CancellationTokenSource.Token;

        try
        {
            // This exception and the status-code one are not caught below, so they reach the
            // caller; only cancellation turns into a null result.
            if (!UserClient.Instance.IsLogin())
            {
                throw new Exception("用户需要先登录到中文校对助手：https://proofread.example/?help");
            }
            using HttpClient client = new HttpClient();

            var requestBody = new CheckRequest();
            FillCheckRequest(requestBody);
            requestBody.Text = text;
            requestBody.CheckCommandNames = fixTypes;

            var response = await client.PostAsJsonAsync(UrlCheck, requestBody, token);

            if (!response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync(token);
                throw new Exception($"错误返回码{response.StatusCode}。内容：{responseContent}");
            }

            var respJson = await response.Content.ReadAsStringAsync(token);
            if (!string.IsNullOrEmpty(respJson))
            {
                // An empty body also yields null, the same result a caller gets after
                // cancellation.
                return CheckJson.Deserialize<CheckResponse<AllCheckResult>>(respJson);
            }

            return null;
        }
        catch (OperationCanceledException)
        {
            Logger?.Error("网络连接已取消，可能是校对规则联网升级。");
            return null;
        }
    }

    /// <summary>
    /// 取消检查
    /// </summary>
    public void Cancel()
    {
        if (CancellationTokenSource != null)
        {
            CancellationTokenSource.Cancel();
        }
        // The next CheckTextAsync creates a fresh source, so Cancel stops only the check in
        // progress.
        CancellationTokenSource = null;
    }

    public static System.Net.Http.Json.JsonContent GetHttpContent(object contentData)
    {
        var option = new System.Text.Json.JsonSerializerOptions() { };
        return System.Net.Http.Json.JsonContent.Create(contentData, mediaType: null, options: option);
    }

    public static System.Net.Http.FormUrlEncodedContent GetHttpContentForm(object contentData)
    {
        var keyPairs = new Dictionary<string, string>();
        var props = contentData.GetType().GetProperties();
        foreach (var prop in props)
        {
            var nameAttr = prop.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name;
            var value = prop.GetValue(contentData)?.ToString();
            // Only properties with a JsonPropertyName and a non-null value become fields, sent as
            // their ToString text; two properties sharing one name make Dictionary.Add throw.
            if (nameAttr != null && value != null)
            {
                keyPairs.Add(nameAttr, value);
            }
        }
        return new System.Net.Http.FormUrlEncodedContent(keyPairs);
    }

    public static void FillCheckRequest(RequestBase checkRequest)
    {
        checkRequest.AccessToken = UserClient.Instance.AuthResult?.AccessToken;
        checkRequest.ClientId = UserClient.Instance.ClientId;
        checkRequest.ClientVer = UserClient.Instance.ClientVer;
        checkRequest.HostId = CheckerClient.HostId;
        checkRequest.HostVer = CheckerClient.HostVer;
        try
        {
            // Replaces the UserClient version with this assembly's version; if reflection throws,
            // the UserClient value stays.
            checkRequest.ClientVer = System.Reflection.Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();
        }
        catch (Exception)
        {
        }
    }
}
