/*
 * Provides static helpers that run work on the Avalonia UI thread and show login, error and
 * information windows from any thread. The plain methods wait for AppInitializationCompleted and
 * then hand the action to the dispatcher. The InUI variants build the message box directly, so
 * they must already be running on the UI thread. The exception helpers walk down inner exceptions
 * first and then pass the message to the error box. Both message boxes share one OK-button layout
 * and differ only in icon and default title.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Checker.Lib;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using Checker.UI.Properties;

namespace Checker.UI;

public class Program
{
    /// <summary>
    /// Shared gate for both dispatch helpers: until it is set to true, callers of RunInUIThread and
    /// RunInUIThreadAsync sleep.
    /// </summary>
    public static bool AppInitializationCompleted = false;

    public static void RunInUIThreadAsync(Action action)
    {
        // Polls once per second for at most 1000 iterations. Once the flag turns true, the
        // remaining iterations do nothing. If it never turns true, the call goes ahead after about
        // 1000 seconds anyway.
        for (int i = 0; i < 1000; i++)
        {
            if (!AppInitializationCompleted)
                Thread.Sleep(1000);
        }
        try
        {
            // The returned operation is not awaited, so the try only covers queuing the action,
            // and the caller continues immediately.
            Dispatcher.UIThread.InvokeAsync(action);
        }
        catch (Exception exception)
        {
            Logger.Instance.LogException(exception);
        }
    }

    public static void RunInUIThread(Action action)
    {
        for (int i = 0; i < 1000; i++)
        {
            if (!AppInitializationCompleted)
                Thread.Sleep(1000);
        }
        try
        {
            // Blocks the caller until the action has run on the UI thread.
            Dispatcher.UIThread.Invoke(action);
        }
        catch (Exception exception)
        {
            Logger.Instance.LogException(exception);
        }
    }

    public static void Login()
    {
        RunInUIThread(() =>
        {
            WindowLogin windowLogin = new WindowLogin();
            windowLogin.Show();
        });
    }

    public static void ShowErrorMessage(string title, string msg)
    {
        RunInUIThread(() =>
        {
            ShowErrorMessageInUI(title, msg);
        });
    }

    public static void ShowErrorMessageInUI(string title, string msg)
    {
        // A null or empty title falls back to the localized error caption, which is why the
        // exception helpers pass an empty string.
        if (string.IsNullOrEmpty(title))
        {
            title = Resource.Error;
        }
        MessageBoxCustomParams param = new MessageBoxCustomParams()
        {
            ButtonDefinitions = new List<ButtonDefinition>()
            {
                new ButtonDefinition()
                {
                    Name = "OK",
                    IsCancel = true,
                    IsDefault = true,
                }
            },
            ContentTitle = title,
            ContentMessage = msg,
            Icon = Icon.Error,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            CanResize = false,
            MaxWidth = 500,
            MaxHeight = 800,
            MinWidth = 350,
            SizeToContent = SizeToContent.WidthAndHeight,
            ShowInCenter = true,
            Topmost = true,
        };
        // Not awaited, so the box opens without blocking and its result is discarded.
        MessageBoxManager.GetMessageBoxCustom(param).ShowWindowAsync();
    }

    public static void ShowErrorException(Exception exception)
    {
        if (exception == null) return;
        var ex = exception;
        // Follows at most 10 inner exceptions. For example, an exception wrapping A, which wraps
        // B, shows B's message.
        for (int i = 0; i < 10; i++)
        {
            if (ex.InnerException == null)
                break;
            ex = ex.InnerException;
        }
        ShowErrorMessage("", ex.Message);
    }

    public static void ShowErrorExceptionInUI(Exception exception)
    {
        if (exception == null) return;
        var ex = exception;
        for (int i = 0; i < 10; i++)
        {
            if (ex.InnerException == null)
                break;
            ex = ex.InnerException;
        }
        ShowErrorMessageInUI("", ex.Message);
    }

    public static void ShowMessage(string title, string msg)
    {
        RunInUIThread(() =>
        {
            ShowMessageInUI(title, msg);
        });
    }

    public static void ShowMessageInUI(string title, string msg)
    {
        if (string.IsNullOrEmpty(title))
        {
            // Same fallback as the error box, but to the tip caption, and the box uses an Info
            // icon.
            title = Resource.Tip;
        }
        MessageBoxCustomParams param = new MessageBoxCustomParams()
        {
            ButtonDefinitions = new List<ButtonDefinition>()
            {
                new ButtonDefinition()
                {
                    Name = "OK",
                    IsCancel = true,
                    IsDefault = true,
                }
            },
            ContentTitle = title,
            ContentMessage = msg,
            Icon = Icon.Info,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            CanResize = false,
            MaxWidth = 500,
            MaxHeight = 800,
            MinWidth = 350,
            SizeToContent = SizeToContent.WidthAndHeight,
            ShowInCenter = true,
            Topmost = true,
        };
        MessageBoxManager.GetMessageBoxCustom(param).ShowWindowAsync();
    }
}
