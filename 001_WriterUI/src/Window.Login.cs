using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CheckLib;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Ursa.Controls;
using Writer.UI.Properties;

namespace Writer.UI;

public partial class WindowLogin : Window
{
    /// <summary>
    /// Polls the login callback once per second until a final result arrives or the user cancels.
    /// </summary>
    private readonly Timer timer;
    /// <summary>
    /// Ticks can overlap, so several callbacks may finish after the timer stops; this flag lets
    /// only the first final result show a message and close the window.
    /// </summary>
    private bool _exited;

    public WindowLogin()
    {
        DataContext = this;

        InitializeComponent();

        // With a 1000 ms interval and AutoReset set, Elapsed fires repeatedly on a timer thread.
        timer = new Timer(1000);
        timer.Elapsed += OnTimedEvent;
        timer.AutoReset = true;
        if (!Avalonia.Controls.Design.IsDesignMode)
        {
            timer.Start();
            // The browser opens three seconds after polling starts.
            Task.Delay(3000).ContinueWith(_ =>
            {
                UtilLib.OpenUrl(UserClient.Instance.GetLoginUrl());
            });
        }
    }

    private void OnTimedEvent(object sender, ElapsedEventArgs e)
    {
        // Each tick starts a new request without waiting for the previous one; the result is
        // handled on the UI thread.
        UserClient.Instance.GetLoginCallback().ContinueWith(task =>
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                // A missing result or ReturnValue means polling simply continues.
                if (task.Result?.ReturnValue != null)
                {
                    if (task.Result.Error.IsNoError())
                    {
                        timer.Stop();
                        if (_exited) return;
                        _exited = true;
                        MessageBox.ShowAsync(string.Format(UI.Properties.Resource.LoginSuccess, task.Result.ReturnValue.UserName), UI.Properties.Resource.Success, icon: MessageBoxIcon.Success);
                        // Passing true gives the window a dialog result of true.
                        Close(true);
                    }
                    else if(task.Result.Error.ErrorCode != CheckErrorMessage.LoginCallbackError.ErrorCode)
                    {
                        // Only LoginCallbackError keeps polling; any other error code ends the
                        // login.
                        timer.Stop();
                        if (_exited) return;
                        _exited = true;
                        MessageBox.ShowAsync(task.Result.Error.ToString(), UI.Properties.Resource.Error, button: MessageBoxButton.OK, icon: MessageBoxIcon.Error);
                        Close();
                    }
                }
            });
        });
    }
    
    private void OnLoginButtonClick(object? sender, RoutedEventArgs e)
    {
        UtilLib.OpenUrl(UserClient.Instance.GetLoginUrl());
    }

    private void OnCancelButtonClick(object? sender, RoutedEventArgs e)
    {
        // Cancelling closes the window with false.
        timer.Stop();
        Close(false);
    }
}
