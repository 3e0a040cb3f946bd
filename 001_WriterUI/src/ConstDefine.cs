/*
 * Holds the program's shared static settings: assembly file names, a product-to-assembly lookup
 * and the server endpoint strings. Most endpoints are built once at type initialization from two
 * root strings passed through CheckLib.ServerSetting.Root, and many can be overwritten later
 * through their setters. The update feed address is recomputed on every read, so it follows the
 * current BitDiff flag.
 */
using System;
using System.Collections.Generic;

namespace Writer.UI;

public static class ConstDefine
{
    public const string AssemblyChecker = "Writer.UI.dll";
    public const string AssemblyUpdater = "AutoUpdater.exe";
    private static string _ProductName = "PRODUCT_NAME";
    public static string ProductName { get => _ProductName; set => _ProductName = value; }
    private static string _CompanyName = "PRODUCT_NAME";
    public static string CompanyName { get => _CompanyName; set => _CompanyName = value; }
    /// <summary>
    /// Returns the entry for the current ProductName, or an empty string when AssemblysDefines has
    /// none.
    /// </summary>
    public static string ReferenceAssembly
    {
        get
        {
            if (AssemblysDefines.TryGetValue(ProductName, out var a)) return a;
            return "";
        }
    }
    /// <summary>
    /// Static initializers run in textual order, so this single entry maps the initial ProductName
    /// to AssemblyChecker. Changing ProductName later does not re-key it, so ReferenceAssembly then
    /// returns empty unless a matching entry is added.
    /// </summary>
    public static Dictionary<string, string> AssemblysDefines = new Dictionary<string, string>()
    {
        { ProductName, AssemblyChecker }
    };
    static bool _BitDiff = false;
    public static bool BitDiff { get => _BitDiff; set => _BitDiff = value; }

    /// <summary>
    /// With BitDiff set, a 64-bit process reads AppCast_x64.xml and a 32-bit one AppCast_x86.xml;
    /// otherwise the file is AppCast.xml.
    /// </summary>
    public static string UrlAppCast
    {
        get
        {
            if (BitDiff)
            {
                string suffix = Environment.Is64BitProcess ? "_x64" : "_x86";
                return $"{UrlWebRoot}/api/Update/{ConstDefineChecker.ProductName}/AppCast{suffix}.xml";
            }
            else
            {
                return $"{UrlWebRoot}/api/Update/{ConstDefineChecker.ProductName}/AppCast.xml";
            }
        }
    }

    public static string UrlWebRoot => _UrlWebRoot;
    public static string UrlApiRoot => _UrlApiRoot;

    /// <summary>
    /// These roots must stay above the fields that concatenate them, or those fields would read
    /// null and keep only their suffix.
    /// </summary>
    private static readonly string _UrlWebRoot = CheckLib.ServerSetting.Root("https://pribelor.pw");
    private static readonly string _UrlApiRoot = CheckLib.ServerSetting.Root("https://api.pribelor.pw");
    /// <summary>
    /// Computed once; assigning UrlHome replaces only this value, not the addresses derived
    /// alongside it.
    /// </summary>
    private static string _UrlHome = _UrlWebRoot + "/";
    public static string UrlHome
    {
        get => _UrlHome;
        set => _UrlHome = value;
    }
    /// <summary>
    /// Uses ConstDefineChecker.ProductName, not this class's ProductName.
    /// </summary>
    private static string _UrlVip = _UrlWebRoot + "/api/vip/" + ConstDefineChecker.ProductName;
    public static string UrlVip
    {
        get => _UrlVip;
        set => _UrlVip = value;
    }
    private static readonly string _UrlCheckUpdate = _UrlWebRoot + "/api/Update/" + ConstDefineChecker.ProductName;
    public static string UrlCheckUpdate => _UrlCheckUpdate;

    private static string _UrlLogin = _UrlWebRoot + "/login";
    public static string UrlLogin
    {
        get => _UrlLogin;
        set => _UrlLogin = value;
    }
    private static string _UrlDashboard = _UrlWebRoot + "/dashboard";
    public static string UrlDashboard
    {
        get => _UrlDashboard;
        set => _UrlDashboard = value;
    }
    private static string _UrlNotepad = _UrlWebRoot + "/notepad";
    public static string UrlNotepad
    {
        get => _UrlNotepad;
        set => _UrlNotepad = value;
    }
    private static string _UrlLoginCallback = _UrlApiRoot + "/auth/callback";
    public static string UrlLoginCallback
    {
        get => _UrlLoginCallback;
        set => _UrlLoginCallback = value;
    }
    private static string _UrlGetAuthInfo = _UrlApiRoot + "/api/clients/GetAuthInfo";
    public static string UrlGetAuthInfo
    {
        get => _UrlGetAuthInfo;
        set => _UrlGetAuthInfo = value;
    }
    private static string _UrlCheck = _UrlApiRoot + "/api/check";
    public static string UrlCheck
    {
        get => _UrlCheck;
        set => _UrlCheck = value;
    }
    private static string _UrlGenerate = _UrlApiRoot + "/api/generate";
    public static string UrlGenerate
    {
        get => _UrlGenerate;
        set => _UrlGenerate = value;
    }
}
