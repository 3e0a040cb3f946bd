namespace CheckLib;

/// <summary>
/// The environment variable CHECKER_SERVER (for example http://127.0.0.1:5080), when set, replaces
/// the scheme and host of a root address; the path after the host stays. Unset, the address is kept.
/// </summary>
public static class ServerSetting
{
    public static string Root(string url)
    {
        var server = Environment.GetEnvironmentVariable("CHECKER_SERVER");
        return string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).AbsolutePath.TrimEnd('/');
    }
}
