/*
 * Central static configuration: assembly names, product and company names, and web and API
 * endpoint URLs, all built from two root addresses passed through ServerSetting.Root. Most URLs
 * are stored in settable static fields filled once at type initialization. UrlAppCast,
 * UrlCheckUpdate and ReferenceAssembly are instead recomputed on every read from the current
 * ProductName and BitDiff.
 */
using DeviceId;
using System;
using System.Collections.Generic;
using CheckLib;

namespace Checker.Lib.Config
{
    public static class ConstDefine
    {
        public const string AssemblyChecker = "CheckerNative.dll";
        public const string ProductNameChecker = "client";
        public const string AssemblyUpdater = "AutoUpdater.exe";

        private static string _productName = "KurumiChecker";
        private static string _companyName = "EldeVel";
        /// <summary>
        /// Keyed by product name. ReferenceAssembly looks up the current ProductName here, so a
        /// product name with no entry yields an empty string.
        /// </summary>
        public static Dictionary<string, string> AssemblysDefines = new Dictionary<string, string>()
        {
            { "KurumiChecker", AssemblyChecker }
        };

        /// <summary>
        /// Selects whether UrlAppCast adds an architecture segment; false by default.
        /// </summary>
        private static bool _BitDiff = false;

        private static readonly string _urlWebRoot = ServerSetting.Root("https://eldevel.example");
        private static readonly string _urlApiRoot = ServerSetting.Root("https://api.eldevel.example/api/v1");

        /// <summary>
        /// Static initializers run in textual order, so _urlWebRoot and _productName are already
        /// set here. Placing these lines above them would interpolate a null root as an empty
        /// string.
        /// </summary>
        private static String _UrlHome = $"{UrlWebRoot}/dashboard";
        private static String _UrlVip = $"{UrlWebRoot}/dashboard/{ProductName}";
        /// <summary>
        /// The device identifier is read once, at type initialization, and there is no setter.
        /// UrlCheckUpdate is built from it on every read, so it follows the current ProductName.
        /// </summary>
        private static readonly String _deviceId = new DeviceIdBuilder().OnWindows(windows => windows.AddWindowsDeviceId()).ToString();
        private static String _urlLogin = $"{UrlWebRoot}/login";
        private static String _urlDashboard = $"{UrlWebRoot}/dashboard";
        private static String _urlNotepad = $"{UrlWebRoot}/dashboard/notepad";
        private static String _urlLoginCallback = $"{UrlApiRoot}/auth/callback";
        private static String _urlGetAuthInfo = $"{UrlApiRoot}/user/auth";
        /// <summary>
        /// ProductName is captured at type initialization, so setting ProductName later leaves this
        /// and _urlGenerate unchanged unless they are reassigned.
        /// </summary>
        private static String _urlCheck = $"{UrlApiRoot}/clients/{ProductName}/check";
        private static String _urlGenerate = $"{UrlApiRoot}/clients/{ProductName}/generate";

        public static string ProductName { get => _productName; set => _productName = value; }
        public static string CompanyName { get => _companyName; set => _companyName = value; }
        public static string ReferenceAssembly => AssemblysDefines.TryGetValue(ConstDefine.ProductName, out var assembly) ? assembly : "";
        public static bool BitDiff { get => _BitDiff; set => _BitDiff = value; }
        /// <summary>
        /// With BitDiff true, a 64-bit process gets an x64 segment before the final part and a
        /// 32-bit process gets x86; otherwise no segment is added.
        /// </summary>
        public static string UrlAppCast => BitDiff
            ? $"{UrlWebRoot}/app-cast/{ConstDefine.ProductName}/{(Environment.Is64BitProcess ? "x64" : "x86")}/APPCAST_FILE"
            : $"{UrlWebRoot}/app-cast/{ConstDefine.ProductName}/APPCAST_FILE";
        public static string UrlWebRoot => _urlWebRoot;
        public static string UrlApiRoot => _urlApiRoot;
        public static string UrlHome { get => _UrlHome; set => _UrlHome = value; }
        public static string UrlVip { get => _UrlVip; set => _UrlVip = value; }
        /// <summary>
        /// Rebuilt on each read, unlike the field-backed URLs.
        /// </summary>
        public static string UrlCheckUpdate => $"{UrlWebRoot}/clients/{ProductName}/versions/latest/assemblies/latest?device_id={_deviceId}";
        public static string UrlLogin { get => _urlLogin; set => _urlLogin = value; }
        public static string UrlDashboard { get => _urlDashboard; set => _urlDashboard = value; }
        public static string UrlNotepad { get => _urlNotepad; set => _urlNotepad = value; }
        public static string UrlLoginCallback { get => _urlLoginCallback; set => _urlLoginCallback = value; }
        public static string UrlGetAuthInfo { get => _urlGetAuthInfo; set => _urlGetAuthInfo = value; }
        public static string UrlCheck { get => _urlCheck; set => _urlCheck = value; }
        public static string UrlGenerate { get => _urlGenerate; set => _urlGenerate = value; }
    }
}
