/*
 * Stores this program's settings and input history as JSON files under the user's roaming
 * application-data folder and loads them back. CheckerConfig is a lazily loaded singleton that
 * reads itself through ConfigManager on first access and writes itself back with Save.
 * ConfigManager turns a category name and a key into a file path of the form
 * root/category/key.json. The general save and load helpers log exceptions instead of throwing
 * them, so a failed load simply yields the type's default value. The input-history helpers work on
 * their own folder and keep a most-recent-first list per key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Checker.Lib.Reactive;

namespace Checker.Lib.Config
{
    public class CheckerConfig : ReactiveModel
    {
        public static CheckerConfig _instance;
        /// <summary>
        /// The first access loads the saved user setting. If no file exists or it cannot be parsed,
        /// the load returns null and a fresh instance with the defaults below is used, so callers
        /// never get null.
        /// </summary>
        public static CheckerConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ConfigManager.Instance.LoadUserSetting<CheckerConfig>(nameof(CheckerConfig));
                }

                if (_instance == null)
                {
                    _instance = new CheckerConfig();
                }

                return _instance;
            }
        }


        /// <summary>
        /// Not serialized, so after every load this is 2000.
        /// </summary>
        [JsonIgnore]
        public int TipForMaxCheck { get; set; } = 2000;

        public List<string> ExcludeWindowClass = new List<string>() { "QQLiveWindowClass", "GDI+ Window (telegramdesktop.exe)" };
        public List<string> ExcludeWindowTitle = new List<string>() { "弹幕助手" };

        public bool IsEnabled { get; set; } = true;

        [JsonIgnore]
        public bool AutoStartOnWindowsStart
        {
            get
            {
                using (var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false))
                {
                    return regKey?.GetValue("ReactiveUIAppCheckerWindows") != null;
                }
            }
            set
            {
                // If the key cannot be opened, regKey is null: enabling does nothing and disabling
                // is skipped by the null-conditional call.
                using (var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (value)
                    {
                        if (regKey != null)
                        {
                            var exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
                            if (!string.IsNullOrWhiteSpace(exePath))
                                regKey.SetValue("ReactiveUIAppCheckerWindows", exePath);
                        }
                    }
                    else
                    {
                        // The false argument keeps DeleteValue from throwing when no entry exists.
                        regKey?.DeleteValue("ReactiveUIAppCheckerWindows", false);
                    }
                }
            }
        }

        /// <summary>
        /// These entries are what a new instance starts with, for example when no settings file has
        /// been saved yet.
        /// </summary>
        public ObservableCollection<DisableApp> DisableApps { get; set; } = new ObservableCollection<DisableApp>
        {
            new DisableApp
            {
               ExeFilePath = "D:\\work\\BaiduSyncdisk\\program_file\\dannmu\\BarrageHelper-App_v2.0-N3.2.7_2023-03-24_113507_031.exe",
               AppName = "explorer.exe"
            },
            new DisableApp
            {
              ExeFilePath = "D:\\Program Files (x86)\\弹幕助手\\BarrageHelper-官方正式版v2.0.0_2023-03-25_010648_248.exe",
              AppName = "正式版弹幕助手"
            }
        };

        /// <summary>
        /// Writes to user_setting/CheckerConfig.json. Failures are logged by SaveConfigInner, not
        /// thrown.
        /// </summary>
        public void Save()
        {
            ConfigManager.Instance.SaveUserSetting(nameof(CheckerConfig), this);
        }

        public void RemoveDisableApp(DisableApp app)
        {
            DisableApps.Remove(app);
        }

        public void OpenDisableAppExeFile(DisableApp app)
        {
            if (!string.IsNullOrEmpty(app.ExeFilePath))
            {
                // Opens Explorer with the file selected rather than running it.
                System.Diagnostics.Process.Start("explorer.exe", "/select," + app.ExeFilePath);
            }
        }
    }

    public class ConfigManager
    {
        public static ConfigManager Instance { get; set; } = new ConfigManager();

        public string UserSettingName { get; set; } = "user_setting";

        /// <summary>
        /// Recomputed on each access; everything is stored below AppData/CompanyName/ProductName.
        /// </summary>
        public string ConfigSaveRootPath => Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            ConstDefine.CompanyName,
            ConstDefine.ProductName
            );

        /// <summary>
        /// 获取历史记录
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<InputHistory> GetInputHistories(string key)
        {
            // Returns null both for a blank key and when no history file exists, so callers must
            // handle null. Unlike LoadConfigInner, file and JSON errors are not caught here.
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }
            var folderPath = Path.Combine(ConfigSaveRootPath, "InputHistory");            
            var filePath = Path.Combine(folderPath, key +".json");
            if (File.Exists(filePath))
            {
                return JsonSerializer.Deserialize<List<InputHistory>>(File.ReadAllText(filePath));
            }
            return null;
        }

        // 添加历史记录
        public void AddInputHistory(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            var folderPath = Path.Combine(ConfigSaveRootPath, "InputHistory");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            var filePath = Path.Combine(folderPath, key + ".json");
            List<InputHistory> histories = GetInputHistories(key);

            if (histories==null)
            {
                histories = new List<InputHistory>();
            }
            // Only the first entry with the same value is removed. The loop breaks right after
            // removing it, because continuing to enumerate a list that has just been modified
            // would throw.
            foreach(var his in histories)
            {
                if (his.Value == value)
                {
                    histories.Remove(his);
                    break;
                }
            }
            // Newest entries go first. A repeated value is therefore moved to the front instead of
            // being duplicated.
            histories.Insert(0,new InputHistory(value));
            
            // At most one entry is added per call, so dropping the last one keeps the cap. For
            // example, 50 stored entries plus a new value gives 51, and the oldest is removed;
            // re-adding an existing value keeps the count at 50.
            if (histories.Count> 50)
            {
                histories.RemoveAt(histories.Count - 1);
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            string jsonString = JsonSerializer.Serialize(histories, options);
            File.WriteAllText(filePath, jsonString);
        }



        /// <summary>
        /// 保存窗口状态到文件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SaveWindowStatus(string key, object value)
        {
            // Window state goes in its own "window" folder, separate from the user settings.
            SaveConfigInner("window", key, value);
        }

        /// <summary>
        /// 读取窗口状态
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T LoadWindowStatus<T>(string key)
        {
            return LoadConfigInner<T>("window", key);
        }
        /// <summary>
        /// With null options the JSON is written indented by SaveConfigInner.
        /// </summary>
        public void SaveUserSetting(string key, object value, JsonSerializerOptions? options = null)
        {
            SaveConfigInner(UserSettingName, key, value, options);
        }

        public T LoadUserSetting<T>(string key, JsonSerializerOptions options = null)
        {
            return LoadConfigInner<T>(UserSettingName, key, options);

        }

        /// <summary>
        /// Returns an empty string for a blank key. As a side effect it creates the user-setting
        /// folder, even if only the path is needed.
        /// </summary>
        public string GetuserSettingPath(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return "";
            }
            var folderPath = Path.Combine(ConfigSaveRootPath, UserSettingName);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return Path.Combine(folderPath, key + ".json");
        }

        /// <summary>
        /// A blank key or a null value is ignored silently. Any exception from creating the folder,
        /// serializing or writing is logged and swallowed, so callers cannot tell that a save
        /// failed.
        /// </summary>
        private void SaveConfigInner(string type, string key, object value, JsonSerializerOptions? options = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(key) || value == null)
                {
                    return;
                }
                var folderPath = Path.Combine(ConfigSaveRootPath, type);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                var filePath = Path.Combine(folderPath, key + ".json");
                if (options == null)
                {
                    options = new JsonSerializerOptions { WriteIndented = true };
                }
                string jsonString = JsonSerializer.Serialize(value, options);
                File.WriteAllText(filePath, jsonString);
            }
            catch (System.Exception e)
            {
                Logger.Instance.LogException(e);
            }
        }


        /// <summary>
        /// Does not create folders. A missing file, a blank key or any read or deserialize
        /// exception all give default(T), for example null for CheckerConfig. Null options mean the
        /// library defaults.
        /// </summary>
        private T LoadConfigInner<T>(string type, string key, JsonSerializerOptions? options = null)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return default(T);
            }
            try
            {
                var filePath = Path.Combine(ConfigSaveRootPath, type, key + ".json");
                if (File.Exists(filePath))
                {
                    return JsonSerializer.Deserialize<T>(File.ReadAllText(filePath),options);
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.LogException(e);
            }
            return default(T);
        }
    }
}
