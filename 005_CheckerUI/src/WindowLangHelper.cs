using Checker.Lib;

namespace Checker.UI
{
    /// <summary>
    /// Texts of the float bar's menu, by key.
    /// </summary>
    public static class WindowLangHelper
    {
        private static readonly Dictionary<string, string> Texts = new()
        {
            ["check_file"] = "在校对工具中打开",
            ["check_type"] = "检查类型",
            ["clean_up_mark"] = "清除标记",
            ["disable"] = "在此程序中禁用",
            ["reset_right"] = "暂停",
            ["hours"] = "小时",
            ["pin_on_top"] = "固定位置",
            ["setting"] = "设置",
        };

        public static string GetLang(string key) => Texts.TryGetValue(key, out var text) ? text : key;
    }

    public static class Lang
    {
        public static string 获取用户输入内容 => "请输入内容";
    }

    internal static class App
    {
        public static Localizer Localizer { get; } = new();
    }

    internal class Localizer
    {
        public string TitleName => Checker.Lib.Config.ConstDefine.ProductName;
    }

    /// <summary>
    /// Raised by ControlGenerateText when one of its action buttons is used.
    /// </summary>
    public delegate void GenerateTextActionHandler(GenerateTextAction action, string? generatedText, bool isHtml);
}
