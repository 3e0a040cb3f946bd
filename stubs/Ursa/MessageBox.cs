// Stand-in for Irihi.Ursa's MessageBox: a modal message window with an icon and the chosen buttons,
// returning the button pressed (closing the window answers as its last button).
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace Ursa.Controls
{
    public enum MessageBoxIcon { None, Question, Error, Success }

    public enum MessageBoxButton { OK, OKCancel, YesNo, YesNoCancel }

    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    public static class MessageBox
    {
        public static async Task<MessageBoxResult> ShowAsync(string message, string? title = null,
            MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxButton button = MessageBoxButton.OK)
        {
            if (!Dispatcher.UIThread.CheckAccess())
                return await Dispatcher.UIThread.InvokeAsync(() => ShowAsync(message, title, icon, button));

            MessageBoxResult[] results = button switch
            {
                MessageBoxButton.OKCancel => [MessageBoxResult.OK, MessageBoxResult.Cancel],
                MessageBoxButton.YesNo => [MessageBoxResult.Yes, MessageBoxResult.No],
                MessageBoxButton.YesNoCancel => [MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel],
                _ => [MessageBoxResult.OK],
            };
            var result = results[^1];
            var window = new Window
            {
                Title = title ?? "",
                SizeToContent = SizeToContent.WidthAndHeight,
                CanResize = false,
                MinWidth = 280,
                MaxWidth = 520,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var r in results)
            {
                // The button text is the bare enum name (OK, Cancel, Yes, No), not the localized
                // button text that Ursa's MessageBox takes from its resources.
                var b = new Button { Content = r.ToString(), MinWidth = 72, HorizontalContentAlignment = HorizontalAlignment.Center, IsDefault = r == results[0] };
                b.Click += (_, _) => { result = r; window.Close(); };
                buttons.Children.Add(b);
            }
            var body = new DockPanel { Margin = new Thickness(20, 16) };
            if (icon != MessageBoxIcon.None)
            {
                var (glyph, color) = icon switch
                {
                    MessageBoxIcon.Question => ("?", Colors.RoyalBlue),
                    MessageBoxIcon.Error => ("!", Colors.Crimson),
                    _ => ("✓", Colors.SeaGreen),
                };
                var mark = new Border
                {
                    Width = 28, Height = 28, CornerRadius = new CornerRadius(14), Background = new SolidColorBrush(color),
                    Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top,
                    Child = new TextBlock { Text = glyph, Foreground = Brushes.White, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
                };
                DockPanel.SetDock(mark, Dock.Left);
                body.Children.Add(mark);
            }
            DockPanel.SetDock(buttons, Dock.Bottom);
            buttons.Margin = new Thickness(0, 16, 0, 0);
            body.Children.Add(buttons);
            body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
            window.Content = body;

            var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var owner = lifetime?.Windows.FirstOrDefault(w => w.IsActive) ?? lifetime?.MainWindow;
            if (owner is { IsVisible: true })
            {
                await window.ShowDialog(owner);
            }
            else
            {
                var closed = new TaskCompletionSource();
                window.Closed += (_, _) => closed.TrySetResult();
                window.Show();
                await closed.Task;
            }
            return result;
        }
    }
}
