/*
 * Holds the view state for a panel that shows generated texts one at a time, with previous and
 * next navigation. AddGeneratedText appends a text and jumps to it, and Previous and Next move the
 * index. All three then recompute the button enable and visibility flags from CurrentIndex and the
 * list count. CurrentIndex and CurrentGeneratedText also raise notifications for the derived
 * CurrentIndexText and TextLength, so bindings to those refresh.
 */
using Checker.Lib.Reactive;

namespace Checker.UI;

/// <summary>
/// 生成文本控件的 ViewModel
/// </summary>
public class ControlGenerateTextModel : ReactiveModel
{
    /// <summary>
    /// 是否启用上一个按钮
    /// </summary>
    public bool IsPreviousButtonEnabled
    {
        get;
        set => RaiseAndSetIfChanged(ref field, value);
    } = false;

    /// <summary>
    /// 是否启用下一个按钮
    /// </summary>
    public bool IsNextButtonEnabled
    {
        get;
        set => RaiseAndSetIfChanged(ref field, value);
    } = false;

    /// <summary>
    /// 是否显示下一个和上一个按钮
    /// </summary>
    public bool IsNextPreviousVisible
    {
        get;
        set => RaiseAndSetIfChanged(ref field, value);
    } = false;

    /// <summary>
    /// 是否展开详细
    /// </summary>
    public bool IsExtended
    {
        get;
        set => RaiseAndSetIfChanged(ref field, value);
    } = true;

    /// <summary>
    /// 生成的文本
    /// </summary>
    public List<string> GeneratedTexts
    {
        get;
        set;
    } = [];

    /// <summary>
    /// 当前索引
    /// </summary>
    public int CurrentIndex
    {
        get;
        set
        {
            RaiseAndSetIfChanged(ref field, value);
            RaisePropertyChanged(nameof(CurrentIndexText));
            RaisePropertyChanged(nameof(TextLength));
        }
    } = 0;

    public string? CurrentGeneratedText
    {
        get;
        set
        {
            RaiseAndSetIfChanged(ref field, value);
            RaisePropertyChanged(nameof(TextLength));
            RaisePropertyChanged(nameof(CurrentIndexText));
        }
    }

    public string? CurrentIndexText
    {
        get
        {
            // Returns null for zero or one text, so no counter is shown. With three texts and
            // CurrentIndex 1, the result is "2/3".
            if (GeneratedTexts == null || GeneratedTexts.Count <= 1)
            {
                return null;
            }

            return $"{CurrentIndex + 1}/{GeneratedTexts.Count}";
        }
    }

    public string? TextLength
    {
        get
        {
            // For example, "hello" yields "5 字符".
            if (string.IsNullOrEmpty(CurrentGeneratedText))
            {
                return null;
            }

            return $"{CurrentGeneratedText.Length} 字符";
        }
    }

    /// <summary>
    /// 是否有生成的文本
    /// </summary>
    public bool HasGeneratedTexts
    {
        get
        {
            return GeneratedTexts is
            {
                // This is true when the list is non-empty, or when a current text is set even
                // though the list is empty.
                Count: > 0,
            } || !string.IsNullOrEmpty(CurrentGeneratedText);
        }
    }

    /// <summary>
    /// 是否是 Html 格式文本
    /// </summary>
    public bool IsHtml
    {
        get;
        set => RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// 添加生成的文本
    /// </summary>
    /// <param name="text"></param>
    public void AddGeneratedText(string text)
    {
        // Null or empty text is ignored, leaving the list and the index unchanged.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        GeneratedTexts.Add(text);
        // For example, adding a third text sets the index to 2. Previous becomes enabled, Next
        // becomes disabled, and the arrows are visible because the count of 3 is greater than 1.
        CurrentIndex = GeneratedTexts.Count - 1;
        IsPreviousButtonEnabled = CurrentIndex > 0;
        IsNextButtonEnabled = CurrentIndex < GeneratedTexts.Count - 1;
        IsNextPreviousVisible = GeneratedTexts.Count > 1;
    }

    /// <summary>
    /// 上一个
    /// </summary>
    public void Previous()
    {
        // For example, moving from 1 to 0 with two or more texts disables Previous and enables
        // Next.
        CurrentIndex--;
        IsPreviousButtonEnabled = CurrentIndex > 0;
        IsNextButtonEnabled = CurrentIndex < GeneratedTexts.Count - 1;
        IsNextPreviousVisible = GeneratedTexts.Count > 1;
    }

    /// <summary>
    /// 下一个
    /// </summary>
    public void Next()
    {
        // For example, moving from 1 to 2 with three texts disables Next and enables Previous.
        CurrentIndex++;
        IsPreviousButtonEnabled = CurrentIndex > 0;
        IsNextButtonEnabled = CurrentIndex < GeneratedTexts.Count - 1;
        IsNextPreviousVisible = GeneratedTexts.Count > 1;
    }
}
