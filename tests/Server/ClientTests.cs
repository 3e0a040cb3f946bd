/*
 * Exercises the sign-in, check and generation clients against the in-process server that the
 * CheckServer collection fixture starts. The static constructor gives the UserClient,
 * CheckerClient and GenerateClient singletons their endpoint URLs before any test runs. Sign-in
 * works by fetching the login URL with a plain HttpClient and then asking for the login callback.
 * The singletons keep their sign-in across tests: SignInUser and SignInUserClient do nothing when
 * already signed in, and tests that change tokens log out at their end. Apply replays returned
 * findings onto the input so the result can be compared with the expected text, and Generate
 * collects a streamed generation into its pieces.
 */
using Avalonia.Headless.XUnit;
using Checker.Lib;
using Checker.Lib.API;
using Checker.Lib.Config;
using CheckLib;
using Xunit;

namespace Tests.Server;

/// <summary>The clients of 003 (the Writer's) and 009 (the Checker's) against the stand-in server.</summary>
[Collection("CheckServer")]
public class ClientTests
{
    /// <summary>
    /// One client shared by all tests does the browser's part: fetching a login URL is what lets
    /// the next login callback succeed, as the first sign-in test shows by getting
    /// LoginCallbackError before the fetch.
    /// </summary>
    private static readonly HttpClient Browser = new();

    /// <summary>
    /// Runs once, before the first test of the class touches a client. It sets the login, callback,
    /// auth-info, check and generate URLs from ConstDefine, and uses the product name as the client
    /// id.
    /// </summary>
    static ClientTests()
    {
        UserClient.Instance.ClientId = ConstDefine.ProductName;
        UserClient.Instance.UrlLogin = ConstDefine.UrlLogin;
        UserClient.Instance.UrlLoginCallback = ConstDefine.UrlLoginCallback;
        UserClient.Instance.UrlGetAuthInfo = ConstDefine.UrlGetAuthInfo;
        CheckerClient.Instance.UrlCheck = ConstDefine.UrlCheck;
        GenerateClient.Instance.UrlGenerate = ConstDefine.UrlGenerate;
    }

    private static async Task SignInUser()
    {
        // Returns early when the singleton already holds a sign-in, so only the first test that
        // needs one pays for the round trip.
        if (User.Instance.IsLogin()) return;
        await Browser.GetStringAsync(User.Instance.GetLoginUrl());
        Assert.True((await User.Instance.GetLoginCallback())!.Error.IsNoError());
    }

    private static async Task SignInUserClient()
    {
        if (UserClient.Instance.IsLogin()) return;
        await Browser.GetStringAsync(UserClient.Instance.GetLoginUrl());
        Assert.True((await UserClient.Instance.GetLoginCallback()).Error.IsNoError());
    }

    [Fact]
    public async Task UserSignsInOnceTheLoginPageWasOpenedAndStoresTheToken()
    {
        // Logs out first because the singleton keeps its sign-in from earlier tests. A callback
        // asked for before the login page is fetched must give LoginCallbackError and leave the
        // user signed out.
        User.Instance.Logout();
        Assert.StartsWith(TestServer.Url + "/login?Guid=", User.Instance.GetLoginUrl());
        var pending = await User.Instance.GetLoginCallback();
        Assert.Equal(CheckErrorMessage.LoginCallbackError.ErrorCode, pending!.Error.ErrorCode);
        Assert.False(User.Instance.IsLogin());

        await Browser.GetStringAsync(User.Instance.GetLoginUrl());
        var done = await User.Instance.GetLoginCallback();

        Assert.True(done!.Error.IsNoError());
        Assert.False(done.ReturnValue!.IsVip);
        Assert.True(User.Instance.IsLogin());
        Assert.Equal(done.ReturnValue.AccessToken, User.Instance.AuthResult!.AccessToken);
        // Reading User.json back through ConfigManager shows the token was also written to the
        // settings folder, not only held in memory.
        Assert.Equal(done.ReturnValue.AccessToken, ConfigManager.Instance.LoadUserSetting<User>("User.json").AuthResult!.AccessToken);
    }

    [Fact]
    public async Task UserClientSignsInOnceTheLoginPageWasOpenedAndStoresTheToken()
    {
        UserClient.Instance.Logout();
        var pending = await UserClient.Instance.GetLoginCallback();
        Assert.Equal(CheckErrorMessage.LoginCallbackError.ErrorCode, pending.Error.ErrorCode);
        Assert.False(UserClient.Instance.IsLogin());

        await Browser.GetStringAsync(UserClient.Instance.GetLoginUrl());
        var done = await UserClient.Instance.GetLoginCallback();

        Assert.True(done.Error.IsNoError());
        Assert.True(UserClient.Instance.IsLogin());
        Assert.Equal(done.ReturnValue!.AccessToken, UserClient.Instance.AuthResult.AccessToken);
        // The UserClient side stores its sign-in under the key "UserClient" through
        // ClientConfigManager rather than ConfigManager.
        Assert.Equal(done.ReturnValue.AccessToken, ClientConfigManager.Instance.LoadUserSetting<UserClient>("UserClient")!.AuthResult.AccessToken);
    }

    [Fact]
    public async Task AuthInfoRefreshesAKnownTokenAndAsksToSignInAgainForAnUnknownOne()
    {
        await SignInUser();
        await SignInUserClient();
        var userToken = User.Instance.AuthResult!.AccessToken;
        var clientToken = UserClient.Instance.AuthResult.AccessToken;

        var userInfo = await User.Instance.GetAuthInfo();
        var clientInfo = await UserClient.Instance.GetAuthInfo();
        Assert.True(userInfo!.Error.IsNoError());
        Assert.Equal(userToken, userInfo.ReturnValue!.AccessToken);
        Assert.True(clientInfo.Error.IsNoError());
        Assert.Equal(clientToken, clientInfo.ReturnValue!.AccessToken);

        // With a token the server does not know, auth info answers LoginAgain. The assertion on
        // "unknown" afterwards shows that User keeps the token instead of clearing it.
        User.Instance.AuthResult = new AuthResult { AccessToken = "unknown" };
        UserClient.Instance.AuthResult = new AuthResult { AccessToken = "unknown" };
        Assert.Equal(CheckErrorMessage.LoginAgain.ErrorCode, (await User.Instance.GetAuthInfo())!.Error.ErrorCode);
        Assert.Equal(CheckErrorMessage.LoginAgain.ErrorCode, (await UserClient.Instance.GetAuthInfo()).Error.ErrorCode);
        Assert.Equal("unknown", User.Instance.AuthResult!.AccessToken);
        // Logging both out leaves the shared singletons signed out, so later tests start from a
        // known state.
        User.Instance.Logout();
        UserClient.Instance.Logout();
    }

    private const string Faulty = "今天天气很好,我们去公园\nthe the cat sat. it was happy";
    private const string Fixed = "今天天气很好，我们去公园。\nThe cat sat. It was happy";

    /// <summary>Applies the findings from the last to the first, as accepting each would.</summary>
    private static string Apply(string text, List<CheckResult> results)
    {
        // Findings are applied from the highest IndexBegin down, so each edit only changes text
        // after the offsets still waiting to be used. In ascending order, an insert or delete
        // would shift the offsets of every later finding. IndexEnd is inclusive here: a finding
        // with begin 3 and end 3 covers one character. Each finding must match its slice and
        // appear in its snippet, and must carry a message and a rule ID. Its first suggested word
        // is then applied. An insert goes at IndexInsert rather than at begin, and any other
        // action type fails the test.
        foreach (var r in results.OrderByDescending(r => r.Pos.IndexBegin))
        {
            int begin = r.Pos.IndexBegin!.Value, length = r.Pos.IndexEnd!.Value - begin + 1;
            Assert.Equal(r.Wrong, text.Substring(begin, length));
            Assert.Contains(r.Wrong, r.WrongSnippet);
            Assert.False(string.IsNullOrEmpty(r.Message));
            Assert.NotNull(r.RuleInfo?.ID);
            var word = r.SuggestList[0].Words![0].Word!;
            text = r.ActionType switch
            {
                ActionType.Replace => text.Remove(begin, length).Insert(begin, word),
                ActionType.Delete => text.Remove(begin, length),
                ActionType.Insert => text.Insert(r.IndexInsert!.Value, word),
                _ => throw new InvalidOperationException(r.ActionType.ToString()),
            };
        }
        return text;
    }

    [Fact]
    public async Task CheckerApiFindsFaultsWithTheirFixesAndNoneInCleanText()
    {
        await SignInUser();
        // The returned findings must turn Faulty into Fixed when applied. Because Assert.Equal
        // compares sequences in order, the server's order of action types is part of what is
        // checked.
        var found = await CheckerApi.Instance.CheckTextAsync(Faulty, [CommandName.CheckText]);
        Assert.True(found!.Error.IsNoError());
        Assert.Equal(Fixed, Apply(Faulty, found.ReturnValue!.AllCheckResults));
        Assert.Equal([ActionType.Replace, ActionType.Insert, ActionType.Replace, ActionType.Delete, ActionType.Replace],
            found.ReturnValue.AllCheckResults.Select(r => r.ActionType));

        // CheckAll on the already corrected text must return no findings at all.
        var clean = await CheckerApi.Instance.CheckTextAsync(Fixed, [CommandName.CheckAll]);
        Assert.True(clean!.Error.IsNoError());
        Assert.Empty(clean.ReturnValue!.AllCheckResults);
    }

    [AvaloniaFact]
    public async Task CheckerClientFindsOnlyTheFaultsOfTheCommandAndNoneInCleanText()
    {
        await SignInUserClient();
        // Only the command's own kind of fault is reported: applying the results corrects the
        // Chinese line, while the English line comes back unchanged.
        var found = await CheckerClient.Instance.CheckTextAsync(Faulty, [CommandName.修正标点]);
        Assert.True(found.Error.IsNoError());
        Assert.Equal("今天天气很好，我们去公园。\nthe the cat sat. it was happy", Apply(Faulty, found.ReturnValue!.AllCheckResults));
        var formula = await CheckerClient.Instance.CheckTextAsync("水的分子式是H2O。", [CommandName.分子式修正]);
        Assert.Equal("水的分子式是H₂O。", Apply("水的分子式是H2O。", formula.ReturnValue!.AllCheckResults));

        var clean = await CheckerClient.Instance.CheckTextAsync(Fixed, [CommandName.Check]);
        Assert.True(clean.Error.IsNoError());
        Assert.Empty(clean.ReturnValue!.AllCheckResults);

        // Cancel after the server answered, before the check resumes on this (blocked) thread: the answer still comes.
        var late = CheckerClient.Instance.CheckTextAsync(Fixed, [CommandName.Check]);
        // Thread.Sleep blocks the thread the test runs on instead of awaiting. An await would let
        // the check's continuation resume before Cancel is reached.
        Thread.Sleep(1000);
        CheckerClient.Instance.Cancel();
        Assert.True((await late).Error.IsNoError());
    }

    [Fact]
    public async Task ChecksWithAnUnknownTokenGetTheSignInErrorAndSignedOutChecksAreRefused()
    {
        // Once signed out, both clients throw rather than return an error result.
        User.Instance.Logout();
        UserClient.Instance.Logout();
        await Assert.ThrowsAnyAsync<Exception>(() => CheckerApi.Instance.CheckTextAsync(Faulty, [CommandName.CheckText]));
        await Assert.ThrowsAnyAsync<Exception>(() => CheckerClient.Instance.CheckTextAsync(Faulty, [CommandName.Check]));

        // With a login date and a token set, the checks no longer throw. The server's rejection of
        // the token comes back as LoginError.
        User.Instance.LoginDate = UserClient.Instance.LoginDate = DateTime.Now;
        User.Instance.AuthResult = new AuthResult { AccessToken = "unknown" };
        UserClient.Instance.AuthResult = new AuthResult { AccessToken = "unknown" };
        Assert.Equal(CheckErrorMessage.LoginError.ErrorCode, (await CheckerApi.Instance.CheckTextAsync(Faulty, [CommandName.CheckText]))!.Error.ErrorCode);
        Assert.Equal(CheckErrorMessage.LoginError.ErrorCode, (await CheckerClient.Instance.CheckTextAsync(Faulty, [CommandName.Check])).Error.ErrorCode);
        User.Instance.Logout();
        UserClient.Instance.Logout();
    }

    /// <summary>
    /// The stream is drained into a list so tests can check the number and size of the pieces as
    /// well as their concatenation.
    /// </summary>
    private static async Task<List<string>> Pieces(IAsyncEnumerable<string> stream)
    {
        var pieces = new List<string>();
        await foreach (var piece in stream) pieces.Add(piece);
        return pieces;
    }

    /// <summary>
    /// Each generation theory runs once per name. Stream uses GenerateApi for "GenerateApi" and
    /// GenerateClient for anything else.
    /// </summary>
    public static TheoryData<string> Generators => ["GenerateApi", "GenerateClient"];

    private static IAsyncEnumerable<string> Stream(string generator, string text, CommandName command, int? length) => generator == "GenerateApi"
        ? GenerateApi.Instance.GenerateTextAsync(text, command, length, null, false)
        : GenerateClient.Instance.GenerateTextAsync(text, command, length, null, false);

    private static Task<List<string>> Generate(string generator, string text, CommandName command, int? length) => Pieces(Stream(generator, text, command, length));

    [Theory]
    [MemberData(nameof(Generators))]
    public async Task GenerationStreamsTextMadeFromTheInputAndTheCacheAnswersARepeat(string generator)
    {
        await SignInUser();
        await SignInUserClient();
        // The generator name and a fresh Guid make the first sentence new on each run and for each
        // generator, so the first generation cannot be answered from the cache. Finding it in the
        // result shows the output is built from the input.
        var first = $"第一句话{generator}{Guid.NewGuid():N}。";
        var text = first + "第二句话讲别的事情，比第一句长一些。";

        var pieces = await Generate(generator, text, CommandName.Outline, null);
        // Streaming is shown by getting more than one piece, each between 1 and 10 characters
        // long.
        Assert.True(pieces.Count > 1);
        Assert.All(pieces, p => Assert.InRange(p.Length, 1, 10));
        var result = string.Concat(pieces);
        Assert.Contains(first, result);
        Assert.Contains("第二句话讲别的事情", result);
        // Passing a length of 20 must give exactly 20 characters of output in total.
        Assert.Equal(20, string.Concat(await Generate(generator, text, CommandName.Outline, 20)).Length);

        // A stream paused between pieces stops when a newer generation starts, and when Cancel is called.
        var paused = Stream(generator, text + "1", CommandName.Outline, null).GetAsyncEnumerator();
        Assert.True(await paused.MoveNextAsync());
        // Running a different generation to its end makes the paused stream's next MoveNextAsync
        // throw a cancellation.
        await Generate(generator, text + "2", CommandName.Outline, null);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(async () => await paused.MoveNextAsync());
        paused = Stream(generator, text + "3", CommandName.Outline, null).GetAsyncEnumerator();
        Assert.True(await paused.MoveNextAsync());
        if (generator == "GenerateApi") GenerateApi.Instance.Cancel(); else GenerateClient.Instance.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(async () => await paused.MoveNextAsync());

        // A cached answer comes whole, before the sign-in is even looked at.
        User.Instance.Logout();
        UserClient.Instance.Logout();
        // After logging out, the same text and command come back as a single piece equal to the
        // earlier result. Summarize on that text is not cached, so it needs a sign-in and throws.
        Assert.Equal([result], await Generate(generator, text, CommandName.Outline, null));
        await Assert.ThrowsAnyAsync<Exception>(() => Generate(generator, text, CommandName.Summarize, null));
    }

    [Theory]
    [MemberData(nameof(Generators))]
    public async Task GenerationWithAnUnknownTokenFailsWithTheServersMessage(string generator)
    {
        // Setting a login date and a token the server does not know sends the request through. The
        // Guid keeps the text out of the cache, so the failure must come from the server and its
        // message must contain LoginError's message.
        User.Instance.LoginDate = UserClient.Instance.LoginDate = DateTime.Now;
        User.Instance.AuthResult = new AuthResult { AccessToken = "unknown" };
        UserClient.Instance.AuthResult = new AuthResult { AccessToken = "unknown" };
        var error = await Assert.ThrowsAnyAsync<Exception>(() => Generate(generator, "生成" + Guid.NewGuid(), CommandName.Rewrite, null));
        Assert.Contains(CheckErrorMessage.LoginError.Message!, error.Message);
        User.Instance.Logout();
        UserClient.Instance.Logout();
    }
}
