/*
 * Static configuration for the client: file names for the checker library and updater, the product
 * and company names, and web and API URLs. The web and API roots are computed once when the type
 * initializes, by passing fixed base addresses to CheckLib.ServerSetting.Root. Every page and
 * endpoint URL is built from one of those roots. The settable URL properties only replace those
 * precomputed strings. ReferenceAssembly and UrlAppCast are worked out again on each read from the
 * current ProductName or BitDiff.
 */
namespace Writer.UI;

public static class ConstDefineChecker
{
    public const  string                   AssemblyChecker     = @"CheckerNative.dll";
    public const  string                   ProductNameChecker  = @"client";
    public const  string                   AssemblyUpdater     = @"AutoUpdater.exe";
    private static string?                 _productName        = @"Renrirex";
    private static string?                 _companyName        = @"COMPANY_NAME";
    /// <summary>
    /// Maps a product name to the library file that ReferenceAssembly returns. With the default
    /// comparer, the lookup is ordinal and case-sensitive.
    /// </summary>
    public static  Dictionary<string,string> AssemblysDefines    = new(){
        {"Renrirex","CheckLib.dll"},
    };
    /// <summary>
    /// False by default, so UrlAppCast ends in win.64 until BitDiff is set.
    /// </summary>
    private static bool  _bitDiff = false;
    private static readonly string _urlWebRoot =
        CheckLib.ServerSetting.Root(@"https://web.example");
    private static readonly string _urlApiRoot =
        CheckLib.ServerSetting.Root(@"https://api.example");
    public static string ProductName
    {
        get => _productName;
        set => _productName = value;
    }

    public static string CompanyName
    {
        get => _companyName;
        set => _companyName = value;
    }

    public static string ReferenceAssembly
    {
        get
        {
            // "Renrirex" yields "CheckLib.dll", and any unlisted name yields "". A null
            // ProductName makes TryGetValue throw ArgumentNullException.
            if (AssemblysDefines.TryGetValue(ProductName, out var v))
                return v;
            return "";
        }
    }

    public static bool BitDiff
    {
        get => _bitDiff;
        set => _bitDiff = value;
    }

    public static string UrlAppCast
    {
        get
        {
            // Reads ConstDefine.ProductName, not this class's ProductName. With BitDiff true in a
            // 32-bit process the path ends in /win.86. With BitDiff false it ends in /win.64
            // whatever the process bitness.
            if (BitDiff)
            {
                var dir = Environment.Is64BitProcess ? @"win.64" : @"win.86";
                return $"{UrlWebRoot}/api/Update/{ConstDefine.ProductName}/{dir}";
            }
            else
                return $"{UrlWebRoot}/api/Update/{ConstDefine.ProductName}/win.64";
        }
    }

    public static string UrlWebRoot
    {
        get => _urlWebRoot;
    }

    /// api root
    public static string UrlApiRoot
    {
        get => _urlApiRoot;
    }

    public static string UrlHome
    {
        get => _urlHome;
        set => _urlHome = value;
    }

    public static string UrlVip
    {
        get => _urlVip;
        set => _urlVip = value;
    }

    /// login
    public static string UrlLogin
    {
        get => _urlLogin;
        set => _urlLogin = value;
    }

    /// Dashboard
    public static string UrlDashboard
    {
        get => _urlDashboard;
        set => _urlDashboard = value;
    }

    public static string UrlNotepad
    {
        get => _urlNotepad;
        set => _urlNotepad = value;
    }

    public static string UrlLoginCallback
    {
        get => _urlLoginCallback;
        set => _urlLoginCallback = value;
    }

    // ApiUrl
    public static string UrlGetAuthInfo
    {
        get => _urlGetAuthInfo;
        set => _urlGetAuthInfo = value;
    }

    public static string UrlCheck
    {
        get => _urlCheck;
        set => _urlCheck = value;
    }

    public static string UrlGenerate
    {
        get => _urlGenerate;
        set => _urlGenerate = value;
    }

    // WebUrl
    private static string _urlHome        = _urlWebRoot + @"/home";
    /// <summary>
    /// Static initializers run in declaration order, so these run after _urlWebRoot and _urlApiRoot
    /// are set. If they were moved above them, they would see null roots and produce bare paths
    /// such as "/home". The VIP link captures ConstDefine.ProductName once, at type initialization.
    /// </summary>
    private static string _urlVip         = _urlWebRoot + @"/vip?app=" + ConstDefine.ProductName;
    private static string _urlLogin       = _urlWebRoot + @"/login";
    private static string _urlDashboard   = _urlWebRoot + @"/dashboard";
    private static string _urlNotepad     = _urlWebRoot + @"/notepad";
    private static string _urlLoginCallback = _urlApiRoot + @"/Account/LoginCallBack";
    private static string _urlGetAuthInfo = _urlApiRoot + @"/Account/GetAuthInfo";
    private static string _urlCheck = _urlApiRoot + @"/Account/Check";
    private static string _urlGenerate = _urlApiRoot + @"/Account/Generate";


}
