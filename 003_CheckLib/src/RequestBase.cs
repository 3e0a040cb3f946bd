using System.Text.Json.Serialization;

namespace CheckLib
{
    /// <summary>
    /// Client and host details sent with every request; derived requests inherit these fields.
    /// </summary>
    public class RequestBase
    {
        /// <summary>
        /// Excluded from JSON, so the server never receives this version string.
        /// </summary>
        [JsonIgnore]
        public string ApiVersion { get; set; } = "0.0.1"; //版本
        public string AccessToken { get; set; } //已登录
        /// <summary>
        /// Nullable, unlike AccessToken, so a request may omit the local login.
        /// </summary>
        public string? LocalAccessToken { get; set; } //本地登录
        
        public string ClientId { get; set; } //操作系统: android, ios, mac, windows, android-kotlin
        public string ClientVer { get; set; } //版本号: windows: 当前程序集版本, android-kotlin: 版本名
        public string HostId { get; set; } //操作系统: android-webview, ios-webview, edge-js, vscode, android-studio, intellij-idea, android-kotlin
        public string HostVer { get; set; } //版本号
        public string IP { get; set; }

        /// <summary>
        /// Gives the serialized JSON form, which leaves out ApiVersion.
        /// </summary>
        public override string ToString()
        {
            return CheckJson.Serialize(this);
        }
    }
}
