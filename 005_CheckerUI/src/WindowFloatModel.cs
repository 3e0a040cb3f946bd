/*
 * Holds the state of a floating window for UI binding and persistence. Of the properties declared
 * here, only Position and IsPin lack JsonIgnore, so System.Text.Json saves and restores just those
 * two. The other properties are runtime-only: tooltip placement, the extension flag and tooltip
 * text raise change notifications, while the two do-not-disturb flags read and write straight
 * through to the WindowManager singleton. Save hands the whole object to ConfigManager, which
 * decides how it is stored.
 */
using Avalonia.Controls;
using Checker.Lib.Config;
using Checker.Lib.Reactive;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Checker.UI
{
    /// <summary>
    /// 悬浮窗口数据模型
    /// </summary>
    public class WindowFloatModel : ReactiveModel
    {
        /// <summary>
        /// Taken from the WindowManager singleton when the object is built, so it stays fixed
        /// unless the setter replaces it.
        /// </summary>
        private WindowManagerModel _windowManagerModel;
        private Point _position;
        private bool _isPin;
        private bool _isExtended;
        private PlacementMode _toolTipPlacementMode;
        private int _toolTipVerticalOffset;
        private string _checkTooltip;

        /// <summary>
        /// 构造函数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WindowFloatModel()
        {
            // Reads WindowManager.Instance without a null check, so the singleton must exist
            // before this model is built, including during deserialization.
            _windowManagerModel = WindowManager.Instance.Model;
            // With no offset set, ToolTipVerticalOffset stays at 0, so tooltips start directly
            // below the target.
            _toolTipPlacementMode = PlacementMode.Bottom;
            _checkTooltip = "忽略当前程序进入免打扰状态";
        }

        /// <summary>
        /// 窗口管理
        /// </summary>
        [JsonIgnore]
        public WindowManagerModel WindowManagerModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _windowManagerModel;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _windowManagerModel = value;
        }

        /// <summary>
        /// 窗口位置
        /// </summary>
        public Point Position
        {
            // Assigns the field without raising a change notification, unlike IsPin, so a change
            // here alone does not update bindings.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _position;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _position = value;
        }

        /// <summary>
        /// 是否已固定
        /// </summary>
        public bool IsPin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _isPin;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RaiseAndSetIfChanged(ref _isPin, value);
        }
        
        /// <summary>
        /// 是否忽略当前程序
        /// </summary>
        [JsonIgnore]
        public bool IsAppDisable
        {
            // Stores no local state and raises no notification, so the value always reflects the
            // WindowManager singleton at the moment it is read.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => WindowManager.Instance.IsAppDisable;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => WindowManager.Instance.IsAppDisable = value;
        }

        /// <summary>
        /// 1小时内不打扰
        /// </summary>
        [JsonIgnore]
        public bool IsAppDisableOneHour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => WindowManager.Instance.IsAppDisableOneHour;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => WindowManager.Instance.IsAppDisableOneHour = value;
        }
        
        /// <summary>
        /// 窗口拓展加载情况
        /// </summary>
        [JsonIgnore]
        public bool IsExtended
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _isExtended;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // CheckTooltip is refreshed on every set, even when the value has not changed. If
                // the singleton is null or returns null, the text falls back to an empty string.
                RaiseAndSetIfChanged(ref _isExtended, value);
                CheckTooltip = WindowManager.Instance?.GetCheckTooltip() ?? "";
            }
        }

        /// <summary>
        /// 提示位置
        /// </summary>
        [JsonIgnore]
        public PlacementMode ToolTipPlacementMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _toolTipPlacementMode;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RaiseAndSetIfChanged(ref _toolTipPlacementMode, value); 
        }

        /// <summary>
        /// 提示垂直偏移
        /// </summary>
        [JsonIgnore]
        public int ToolTipVerticalOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _toolTipVerticalOffset;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RaiseAndSetIfChanged(ref _toolTipVerticalOffset, value);
        }

        /// <summary>
        /// 检查当前程序
        /// </summary>
        [JsonIgnore]
        public string CheckTooltip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _checkTooltip;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RaiseAndSetIfChanged(ref _checkTooltip, value);
        }
        
        /// <summary>
        /// 保存
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            // The setting key is the literal "WindowFloatModel", so renaming the class changes
            // where the settings are saved and loaded.
            ConfigManager.Instance.SaveUserSetting(nameof(WindowFloatModel), this);
        }
    }
}
