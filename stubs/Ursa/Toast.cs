// Stand-in for Irihi.Ursa's toasts: WindowToastManager shows Toast messages through Avalonia's
// WindowNotificationManager on the given top level.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Styling;

namespace Ursa.Controls
{
    public class Toast
    {
        public Toast(string content) => Content = content;

        public object? Content { get; set; }
    }

    public class WindowToastManager : WindowNotificationManager
    {
        protected override Type StyleKeyOverride => typeof(WindowNotificationManager);

        public WindowToastManager(TopLevel host) : base(host)
        {
            Styles.Add(new Style(x => x.OfType<NotificationCard>().Class("NoBorder"))
            {
                Setters = { new Setter(BorderThicknessProperty, new Thickness(0)) }
            });
        }

        public void Show(object content, NotificationType type, Action? onClick = null, bool showBorder = true)
        {
            Show(content is Toast t ? t.Content ?? "" : content, type, null, onClick, null, showBorder ? null : ["NoBorder"]);
        }
    }
}
