/*
 * Adapts one check result for binding. Setting CheckResult caches its insert-text parts and raises
 * change notifications for every derived property, so bound views refresh flags and texts
 * together. Displayed texts pass through FixChars, which applies the ReplaceChars table.
 */
using Checker.Lib;
using Checker.Lib.Reactive;
using CheckLib;

namespace Checker.UI;

public class WindowActionModel : ReactiveModel
{
    private MarkModel? markModel;
    private Dictionary<string, string> replaceChars = new Dictionary<string, string>() {
        {"<", "&lt;" },
        {"&gt;", "&lt;"},
        {"\"", "&quot;"}

    };
    private CheckResult? checkResult;
    private List<string>? insertTexts;

    public MarkModel? MarkModel { get => markModel; set => markModel = value; }

    public Dictionary<string, string> ReplaceChars { get => replaceChars; set => replaceChars = value; }

    public CheckResult? CheckResult
    {
        get => checkResult;
        set
        {
            // The cache is filled before the notifications below, so InsertText and its neighbours
            // read the new parts when queried; a null result clears it.
            insertTexts = value?.GetInsertText();
            RaiseAndSetIfChanged(ref checkResult, value);
            RaisePropertyChanged(nameof(WrongText));
            RaisePropertyChanged(nameof(RightText));
            RaisePropertyChanged(nameof(IsReplace));
            RaisePropertyChanged(nameof(IsInsert));
            RaisePropertyChanged(nameof(IsDelete));
            RaisePropertyChanged(nameof(InsertPrefixText));
            RaisePropertyChanged(nameof(InsertText));
            RaisePropertyChanged(nameof(InsertSuffixText));
        }
    }

    public bool IsReplace => CheckResult?.ActionType == ActionType.Replace;
    public bool IsDelete => CheckResult?.ActionType == ActionType.Delete;
    public bool IsInsert => CheckResult?.ActionType == ActionType.InsertAfter;

    public string? WrongText => FixChars( CheckResult?.Wrong);
    /// <summary>
    /// Takes the first word of the first suggestion; a missing list or word yields null.
    /// </summary>
    public string? RightText => FixChars(CheckResult?.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word);

    /// <summary>
    /// These three properties give text only when exactly three parts were returned; any other
    /// count gives null.
    /// </summary>
    public string? InsertPrefixText => insertTexts != null && insertTexts.Count == 3 ? insertTexts[0] : null;
    public string? InsertText => insertTexts != null && insertTexts.Count == 3 ?FixChars(insertTexts[1]) : null;
    public string? InsertSuffixText => insertTexts != null && insertTexts.Count == 3 ? insertTexts[2] : null;

    public string?FixChars(string? text)
    {
        if (text == null) return null;
        foreach (var item in ReplaceChars)
        {
            text = text.Replace(item.Key, item.Value);
        }
        return text;
    }


}
