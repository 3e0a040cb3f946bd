// Stand-in for MessageBox.Avalonia 3.x (MsBox.Avalonia): only the members the Checker calls.
// A plain Avalonia dialog window: title, icon text, message and one button per result.
using Avalonia.Controls;
using Avalonia.Layout;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;

namespace MsBox.Avalonia.Enums
{
    public enum ButtonEnum { Ok, YesNo, OkCancel, OkAbort, YesNoCancel, YesNoAbort }
    public enum ButtonResult { Ok, Yes, No, Abort, Cancel, None }
    public enum Icon { None, Battery, Database, Error, Folder, Forbidden, Info, Plus, Question, Setting, SpeakerLess, SpeakerMore, Stop, Stopwatch, Success, Warning, Wifi }
}

namespace MsBox.Avalonia.Models
{
    public class ButtonDefinition
    {
        public string Name { get; set; } = "OK";
        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
    }
}

namespace MsBox.Avalonia.Dto
{
    public class MessageBoxCustomParams
    {
        public IEnumerable<ButtonDefinition> ButtonDefinitions { get; set; } = [];
        public string ContentTitle { get; set; } = "";
        public string ContentMessage { get; set; } = "";
        public Icon Icon { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }
        public bool CanResize { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double MinWidth { get; set; }
        public SizeToContent SizeToContent { get; set; } = SizeToContent.WidthAndHeight;
        public bool ShowInCenter { get; set; }
        public bool Topmost { get; set; }
    }
}

namespace MsBox.Avalonia
{
    public interface IMsBox<T>
    {
        Task<T> ShowWindowAsync();
    }

    public static class MessageBoxManager
    {
        public static IMsBox<ButtonResult> GetMessageBoxStandard(string title, string text, ButtonEnum @enum = ButtonEnum.Ok,
            Icon icon = Icon.None, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen)
        {
            var results = @enum switch
            {
                ButtonEnum.YesNo => new[] { ButtonResult.Yes, ButtonResult.No },
                ButtonEnum.OkCancel => new[] { ButtonResult.Ok, ButtonResult.Cancel },
                ButtonEnum.OkAbort => new[] { ButtonResult.Ok, ButtonResult.Abort },
                ButtonEnum.YesNoCancel => new[] { ButtonResult.Yes, ButtonResult.No, ButtonResult.Cancel },
                ButtonEnum.YesNoAbort => new[] { ButtonResult.Yes, ButtonResult.No, ButtonResult.Abort },
                _ => new[] { ButtonResult.Ok },
            };
            var p = new MessageBoxCustomParams { ContentTitle = title, ContentMessage = text, Icon = icon, WindowStartupLocation = windowStartupLocation };
            return new Box<ButtonResult>(p, results.Select(r => (r.ToString(), r)).ToList(), ButtonResult.None);
        }

        public static IMsBox<string> GetMessageBoxCustom(MessageBoxCustomParams p)
            => new Box<string>(p, p.ButtonDefinitions.Select(b => (b.Name, b.Name)).ToList(),
                p.ButtonDefinitions.FirstOrDefault(b => b.IsCancel)?.Name ?? "");
    }

    internal class Box<T>(MessageBoxCustomParams p, List<(string Text, T Result)> buttons, T closed) : IMsBox<T>
    {
        public Window? Window { get; private set; }

        public Task<T> ShowWindowAsync()
        {
            var done = new TaskCompletionSource<T>();
            var result = closed;
            var win = new Window
            {
                Title = p.ContentTitle, WindowStartupLocation = p.WindowStartupLocation, CanResize = p.CanResize,
                MaxWidth = p.MaxWidth, MaxHeight = p.MaxHeight, MinWidth = p.MinWidth, SizeToContent = p.SizeToContent, Topmost = p.Topmost,
            };
            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
            foreach (var (text, value) in buttons)
            {
                // IsDefault and IsCancel are not set on these buttons, so Enter and Escape press
                // none of them. IsCancel only chooses the result returned when the window is
                // closed some other way, whereas the library applies them to its buttons.
                var button = new Button { Content = text };
                button.Click += (_, _) => { result = value; win.Close(); };
                bar.Children.Add(button);
            }
            var body = new StackPanel { Margin = new(16), Spacing = 12 };
            // The icon appears as its enum name in a text block, not as the image the library
            // shows.
            if (p.Icon != Icon.None) body.Children.Add(new TextBlock { Text = p.Icon.ToString() });
            body.Children.Add(new TextBlock { Text = p.ContentMessage, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap });
            body.Children.Add(bar);
            win.Content = body;
            win.Closed += (_, _) => done.TrySetResult(result);
            Window = win;
            win.Show();
            return done.Task;
        }
    }
}
