using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CheckLib
{
    /// <summary>
    /// 客户端配置文件管理工具类
    /// </summary>
    public class ClientConfigManager
    {
        /// <summary>
        /// 获取配置管理器的单例实例
        /// </summary>
        /// <remarks>
        /// 使用静态属性实现单例模式，提供全局唯一的配置管理器访问点
        /// 适用于需要共享配置管理功能的场景
        /// </remarks>
        public static ClientConfigManager Instance { get; set; } = new ClientConfigManager();

        /// <summary>
        /// 当前登录用户名
        /// </summary>
        /// <remarks>
        /// 默认值由构造函数设置。
        /// 该属性用于标识当前用户会话上下文。
        /// </remarks>
        public string UserSettingName { get; set; }

        /// <summary>
        /// 公司名
        /// </summary>
        /// <remarks>
        /// 用于组织配置文件路径的一级目录
        /// 允许为空，但建议设置以规范文件存储
        /// </remarks>
        [JsonIgnore]//忽略序列化
        public string? CompanyName { get; set; } = null;

        /// <summary>
        /// 产品名
        /// </summary>
        /// <remarks>
        /// 用于组织配置文件路径的二级目录
        /// 允许为空，但建议设置以标识具体产品
        /// </remarks>
        [JsonIgnore]//忽略序列化
        public string? ProductName { get; set; } = null;

        /// <summary>
        /// 获取配置文件根目录路径
        /// </summary>
        /// <remarks>
        /// 路径结构：
        /// C:\Users\{用户名}\AppData\Roaming\{公司名}\{产品名}
        /// 使用环境变量动态获取用户配置目录
        /// </remarks>
        public string ConfigSaveRootPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName ?? "", ProductName ?? "");

        /// <summary>
        /// 构造函数初始化
        /// </summary>
        /// <remarks>
        /// 设置默认用户名
        /// </remarks>
        public ClientConfigManager()
        {
            // This default is used as a folder name, so it must stay valid as a path segment;
            // changing it moves where user settings are looked up and hides settings saved under
            // the old name.
            UserSettingName = "默认用户e67e1386-2579-4bb4-93a8-8d8bd3711c80";
        } 
        /// <summary>
        /// 保存窗口状态配置（公共方法）
        /// </summary>
        /// <param name="key">配置键名</param>
        /// <param name="value">配置值对象</param>
        /// <remarks>
        /// 使用NoInlining防止方法被内联优化，确保所有调用都通过实际实现
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveWindowStatus(string key, object value) =>
            SaveConfig("WindowStatus", key, value);

        /// <summary>
        /// 加载窗口状态配置（公共方法）
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="key">配置键名</param>
        /// <returns>反序列化后的配置对象，失败返回default(T)</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T? LoadWindowStatus<T>(string key) =>
            LoadConfig<T>("WindowStatus", key);

        /// <summary>
        /// 保存用户设置配置（公共方法）
        /// </summary>
        /// <param name="key">配置键名</param>
        /// <param name="value">配置值对象</param>
        /// <param name="options">可选的选项</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveUserSetting(string key, object value, JsonSerializerOptions? options = null) =>
            SaveConfig(UserSettingName, key, value, options);

        /// <summary>
        /// 加载用户设置配置（公共方法）
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="key">配置键名</param>
        /// <param name="options">可选的选项</param>
        /// <returns>反序列化配置对象，失败返回默认值</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T? LoadUserSetting<T>(string key, JsonSerializerOptions? options = null) =>
            LoadConfig<T>(UserSettingName, key, options);

        /// <summary>
        /// 获取用户设置文件路径
        /// </summary>
        /// <param name="key">配置键名</param>
        /// <returns>设置文件完整路径</returns>
        /// <remarks>
        /// 自动创建所需子目录（如果不存在）
        /// 文件后缀固定为7ed7e353-cede-40c8-b08c-119f54dd591d标识为配置文件
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetuserSettingPath(string key)
        {
            // An empty string is returned instead of throwing, so callers must check for it before
            // using the path.
            if (string.IsNullOrWhiteSpace(key))
                return "";

            // User settings live in a folder named after UserSettingName beside the "WindowStatus"
            // folder, so a user name equal to "WindowStatus" would share files with window state.
            var path = Path.Combine(ConfigSaveRootPath, UserSettingName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return Path.Combine(path, $"{key}7ed7e353-cede-40c8-b08c-119f54dd591d");
        }

        /// <summary>
        /// 通用配置保存（内部方法）
        /// </summary>
        /// <param name="type">配置类型（WindowStatus或UserSetting）</param>
        /// <param name="key">配置键名</param>
        /// <param name="value">配置值对象</param>
        /// <param name="options">自定义JSON选项，默认带格式化</param>
        /// <remarks>
        /// 核心功能：
        /// 1. 自动创建二级目录
        /// 2. 带格式JSON序列化
        /// 3. 异常静默处理
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveConfig(string type, string key, object value, JsonSerializerOptions? options = null)
        {
            try
            {
                // A null value is not written, so saving null never clears an existing file; the
                // old content stays and is still returned by the load methods.
                if (string.IsNullOrWhiteSpace(key) || value == null) return;
                // With CompanyName and ProductName both null, the empty segments are skipped by
                // Path.Combine and type folders sit directly under the roaming application-data
                // folder.
                string path = Path.Combine(ConfigSaveRootPath, type);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                string json_file_path = Path.Combine(path, $"{key}7ed7e353-cede-40c8-b08c-119f54dd591d");
                // Options are created only when the caller passes none, so caller-supplied options
                // keep their own WriteIndented setting.
                options ??= new JsonSerializerOptions { WriteIndented = true };
                string json_data = System.Text.Json.JsonSerializer.Serialize(value, options);
                // WriteAllText replaces the whole file on each save, so the last saved value for a
                // key wins.
                File.WriteAllText(json_file_path, json_data); 
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 通用配置加载（内部方法）
        /// </summary>
        /// <typeparam name="T">目标反序列化类型</typeparam>
        /// <param name="type">配置类型目录名</param>
        /// <param name="key">配置键名</param>
        /// <param name="options">自定义反序列化选项</param>
        /// <returns>成功返回反序列化对象，失败返回default(T)</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private T? LoadConfig<T>(string type, string key, JsonSerializerOptions? options = null)
        {
            if (string.IsNullOrWhiteSpace(key)) return default;
            try
            {
                // Uses the same key-plus-suffix file name as SaveConfig, so a value saved under a
                // type and key is found again only with the identical type and key. No directory
                // is created here, so a missing folder simply falls through to File.Exists being
                // false.
                string jsonFilePath = Path.Combine(ConfigSaveRootPath, type, $"{key}7ed7e353-cede-40c8-b08c-119f54dd591d");
                if (File.Exists(jsonFilePath))
                {
                    string json = File.ReadAllText(jsonFilePath);
                    // A null options argument is passed straight through, so loading uses the
                    // serializer defaults, while saving without options writes indented JSON; both
                    // read back the same because indentation does not affect parsing.
                    return System.Text.Json.JsonSerializer.Deserialize<T>(json, options);
                }
            }
            catch (Exception)
            {
            }
            // A missing file, unreadable file, JSON that does not match T, or a literal JSON null
            // all end here or return default(T), so callers cannot tell "never saved" from "failed
            // to load".
            return default;
        }
    }
}
