/*
 * Exposes the window manager's model, captured once at construction, for data binding.
 */
using Checker.Lib.Reactive;

namespace Checker.UI;

public class WindowGenerateModel : ReactiveModel
{
    public WindowManagerModel WindowManagerModel { get; set; }

    public WindowGenerateModel()
    {
        WindowManagerModel = WindowManager.Instance.Model;
    }
}
