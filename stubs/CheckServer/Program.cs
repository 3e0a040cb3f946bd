// Stand-in for the sign-in, proofreading, generation and web-page servers that the three URL
// classes name; the programs reach it through CHECKER_SERVER.
using System.Collections.Concurrent;
using CheckLib;
using CheckLib.Generate;

namespace CheckServer;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var signedIn = new ConcurrentDictionary<string, AuthResult>();
        var tokens = new ConcurrentDictionary<string, AuthResult>();
        var userCount = 0;

        app.MapGet("/login", (HttpRequest req) =>
        {
            string guid = req.Query["Guid"].FirstOrDefault() ?? req.Query["LoginGuid"].FirstOrDefault();
            if (string.IsNullOrEmpty(guid)) return Page("Sign in", "The address names no Guid or LoginGuid.");
            var id = Interlocked.Increment(ref userCount);
            var auth = new AuthResult { AccessToken = Guid.NewGuid().ToString("N"), UserName = "user" + id, UserId = id };
            tokens[auth.AccessToken] = auth;
            signedIn[guid] = auth;
            return Page("Sign in", $"Signed in as {auth.UserName}. You can return to the program.");
        });
        foreach (var path in new[] { "/auth/callback", "/api/v1/auth/callback", "/Account/LoginCallBack" })
            app.MapGet(path, (HttpRequest req) =>
            {
                string guid = req.Query["Guid"].FirstOrDefault() ?? req.Query["LoginGuid"].FirstOrDefault() ?? "";
                // A sign-in is handed out once; until the login page marks the guid, it is pending.
                return signedIn.TryRemove(guid, out var auth) ? Json(auth, CheckErrorMessage.NoError) : Json<AuthResult>(null, CheckErrorMessage.LoginCallbackError);
            });
        foreach (var path in new[] { "/api/clients/GetAuthInfo", "/Account/GetAuthInfo", "/api/v1/user/auth" })
            app.MapPost(path, async (HttpRequest req) =>
            {
                var param = CheckJson.Deserialize<AuthParam>(await ReadBody(req));
                return tokens.TryGetValue(param?.AccessToken ?? "", out var auth) ? Json(auth, CheckErrorMessage.NoError) : Json<AuthResult>(null, CheckErrorMessage.LoginAgain);
            });
        foreach (var path in new[] { "/api/check", "/Account/Check", "/api/v1/clients/{product}/check" })
            app.MapPost(path, async (HttpRequest req) =>
            {
                var check = CheckJson.Deserialize<CheckRequest>(await ReadBody(req));
                if (!tokens.ContainsKey(check?.AccessToken ?? "")) return Json<AllCheckResult>(null, CheckErrorMessage.LoginError);
                if (check.CheckCommandNames is not { Length: > 0 }) return Json<AllCheckResult>(null, CheckErrorMessage.ParamError);
                if (string.IsNullOrEmpty(check.Text)) return Json<AllCheckResult>(null, CheckErrorMessage.NoText);
                return Json(new AllCheckResult { AllCheckResults = CheckRules.Check(check.Text, check.CheckCommandNames) }, CheckErrorMessage.NoError);
            });
        foreach (var path in new[] { "/api/generate", "/Account/Generate", "/api/v1/clients/{product}/generate" })
            app.MapPost(path, async (HttpContext ctx) =>
            {
                var gen = CheckJson.Deserialize<GenerateRequest>(await ReadBody(ctx.Request));
                if (!tokens.ContainsKey(gen?.AccessToken ?? ""))
                {
                    ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await ctx.Response.WriteAsync(CheckErrorMessage.LoginError.ToString());
                    return;
                }
                var text = Generator.Generate(gen);
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                for (int i = 0, n; i < text.Length; i += n)
                {
                    n = Math.Min(4, text.Length - i);
                    if (char.IsHighSurrogate(text[i + n - 1]) && i + n < text.Length) n++;
                    await ctx.Response.WriteAsync(text.Substring(i, n));
                    await ctx.Response.Body.FlushAsync();
                    await Task.Delay(10);
                }
            });
        foreach (var path in new[] { "/", "/home", "/dashboard", "/dashboard/{**rest}", "/notepad", "/vip", "/api/vip/{product}" })
            app.MapGet(path, (HttpRequest req) => Page(req.Path, "A plain page of the stand-in server. No purchase is offered here."));
        UpdateFeed.Map(app);
        return app;
    }

    static async Task<string> ReadBody(HttpRequest req) => await new StreamReader(req.Body).ReadToEndAsync();

    static IResult Json<T>(T value, CheckError error) =>
        Results.Content(CheckJson.Serialize(new CheckResponse<T> { ReturnValue = value, Error = error }), "application/json; charset=utf-8");

    static IResult Page(string title, string text) =>
        Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{System.Net.WebUtility.HtmlEncode(title)}</title></head><body><h1>{System.Net.WebUtility.HtmlEncode(title)}</h1><p>{text}</p></body></html>", "text/html; charset=utf-8");
}
