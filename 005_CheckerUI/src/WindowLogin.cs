/*
 * Login window that opens the login URL three seconds after construction and polls the user
 * service for a login callback once per second, skipping both outside design mode. Each timer tick
 * calls GetLoginCallback and hands the finished task to UpdateLoginStatus. That method marshals
 * onto the UI thread and stops polling on success or on any error other than LoginCallbackError,
 * then closes the window. Cancelling stops the timer and closes with true.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CheckLib;
using Checker.Lib;
using AuthResult = CheckLib.AuthResult;

namespace Checker.UI;

public partial class WindowLogin : Window
{
    /// <summary>
    /// With AutoReset the timer keeps ticking until Stop is called, and its Elapsed handler runs
    /// off the UI thread.
    /// </summary>
    private System.Timers.Timer _callbackTimer = null!;
    /// <summary>
    /// Set by the first final result so that ticks already in flight cannot show a second message
    /// or close the window again.
    /// </summary>
    private bool _windowClosed = false;

    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    public WindowLogin()
    {
        DataContext = this;

        InitializeComponent();
        _callbackTimer = new System.Timers.Timer(1000)
        {
            AutoReset = true
        };
        _callbackTimer.Elapsed += QueryLoginCallback;
        // 非设计模式下启动定时器和延时任务
        // IsDesignMode is a bool value which is true when the application is in design mode
        if (Design.IsDesignMode is false)
        {
            _callbackTimer.Start();
            // Fire-and-forget: the continuation runs after the delay and its outcome is never
            // observed.
            Task.Delay(3000).ContinueWith(_ => UtilLib.OpenUrl(User.Instance.GetLoginUrl()));
        }
    }

    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    private void QueryLoginCallback(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Each tick starts a new request without waiting for the previous one, so several results
        // may finish close together.
        User.Instance.GetLoginCallback().ContinueWith(t => UpdateLoginStatus(t));
    }

    private void OpenLoginPage_OnClick(object? sender, RoutedEventArgs e)
    {
        UtilLib.OpenUrl(User.Instance.GetLoginUrl());
    }

    private void CancelLogin_OnClick(object? sender, RoutedEventArgs e)
    {
        _callbackTimer.Stop();
        // Closes with true, the same result the success path uses.
        Close(true);
    }

    private void UpdateLoginStatus(Task<CheckResponse<AuthResult>> task)
    {
        Program.RunInUIThread(() =>
        {
            // A response without a ReturnValue is ignored and polling continues.
            if (task.Result?.ReturnValue is not null)
            {
                if (task.Result.Error.IsNoError())
                {
                    _callbackTimer.Stop();
                    // 防止多次触发
                    if (_windowClosed) return;
                    _windowClosed = true;
                    Program.ShowMessage(Properties.Resource.Tip,
                        Properties.Resource.LoginSuccessfulTip + task.Result.ReturnValue.UserName);
                    Close(true);
                }
                else if (task.Result.Error.ErrorCode != CheckErrorMessage.LoginCallbackError.ErrorCode)
                {
                    // Any error other than LoginCallbackError is final, so the window closes
                    // without a result.
                    _callbackTimer.Stop();
                    // 防止多次触发
                    if (_windowClosed) return;
                    _windowClosed = true;
                    Program.ShowErrorMessage(Properties.Resource.Error,
                        task.Result.Error.ToString());
                    Close();
                }
            }
        });
    }
}
