/*
 * Bindable state for a tip window: its title, a GIF URI or image, whether the GIF is showing,
 * whether previous and next are enabled, and a do-not-show flag. Each setter raises change
 * notification only when the value differs. DoNotShow is also saved to the user settings.
 */
using System;
using Avalonia.Media;

namespace Checker.UI;

public class WindowTipModel : Checker.Lib.Reactive.ReactiveModel
{
    private string _title;

    public string Title
    {
        get => _title;
        set => RaiseAndSetIfChanged(ref _title, value);
    }

    private bool _isGifShowing;

    public bool IsGifShowing
    {
        get => _isGifShowing;
        set => RaiseAndSetIfChanged(ref _isGifShowing, value);
    }

    private Uri? _gifUri;
    public Uri? GifUri
    {
        get => _gifUri;
        set => RaiseAndSetIfChanged(ref _gifUri, value);
    }

    private IImage? _image;

    public IImage? Image
    {
        get => _image;
        set => RaiseAndSetIfChanged(ref _image, value);
    }

    private bool _isPrevEnable;

    public WindowTipModel()
    {
        // Fields are set directly, so construction raises no notifications.
        _isPrevEnable = true;
        _isNextEnable = true;
    }

    public bool IsPrevEnable
    {
        get => _isPrevEnable;
        set => RaiseAndSetIfChanged(ref _isPrevEnable, value);
    }

    private bool _isNextEnable;

    public bool IsNextEnable
    {
        get => _isNextEnable;
        set => RaiseAndSetIfChanged(ref _isNextEnable, value);
    }

    private bool _doNotShow;

    public bool DoNotShow
    {
        get => _doNotShow;
        set
        {
            RaiseAndSetIfChanged(ref _doNotShow, value);
            // Saved on every assignment, even when the value is unchanged, under the key
            // "WindowTipDoNotShow" built from the two nameof values.
            Checker.Lib.Config.ConfigManager.Instance.SaveUserSetting(nameof(WindowTip) + nameof(DoNotShow), value);
        }
    }

}
