/*
 * Holds one proofreading finding: the flagged text and its position, suggestions, rule and
 * severity, with an optional context snippet and insertion point. DeepClone gives a copy that can
 * be edited without touching this result. ExpandSnippet fills WrongSnippet and PosSnippet from the
 * checked text and needs Pos set first. GetInsertText splits Wrong around IndexInsert for
 * insert-type findings.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CheckLib;

public class CheckResult
{
    public string Wrong { get; set; }

    public string WrongSnippet { get; set; }

    public SuggestWord[] SuggestList { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// New results default to Replace, and GetInsertText returns a list only when this is Insert.
    /// </summary>
    public ActionType ActionType { get; set; } = ActionType.Replace;

    public CheckDataPos Pos { get; set; }

    public CheckDataPos PosSnippet { get; set; }

    public ErrorLevel ErrorLevel { get; set; }

    public RuleInfo RuleInfo { get; set; }

    public int? IndexInsert { get; set; }

    public CheckResult DeepClone()
    {
        // MemberwiseClone copies strings, enums and IndexInsert directly; the reference-type
        // members below are rebuilt so the clone shares none of them.
        var objClone = (CheckResult)this.MemberwiseClone();
        if (Pos != null)
        {
            objClone.Pos = Pos.Clone();
        }

        if (PosSnippet != null)
        {
            objClone.PosSnippet = PosSnippet.Clone();
        }

        if (SuggestList != null)
        {
            // Each suggestion is rebuilt from Words (copying only Word), Frequency and Message,
            // and a null Words stays null.
            objClone.SuggestList = SuggestList.Select(a => new SuggestWord()
            {
                Words = a.Words == null ? null : a.Words.Select(b => new SuggestOneWord() { Word = b.Word }).ToArray(),
                Frequency = a.Frequency,
                Message = a.Message
            }).ToArray();
        }

        if (this.RuleInfo != null)
        {
            objClone.RuleInfo = new RuleInfo()
            {
                ID = this.RuleInfo.ID,
                Name = this.RuleInfo.Name,
                Description = this.RuleInfo.Description,
                ErrorLevel = this.RuleInfo.ErrorLevel,
                Version = this.RuleInfo.Version,
                LanguageId = this.RuleInfo.LanguageId,
            };
        }
        return objClone;
    }

    /// <summary>
    /// 扩展Wrong的上下文 到 WrongSnippet
    /// </summary>
    /// <param name="checkContent"></param>
    public void ExpandSnippet(string checkContent)
    {
        if (Pos == null || string.IsNullOrEmpty(checkContent))
        {
            return;
        }
        var indexBegin = Pos.IndexBegin;
        var indexEnd = Pos.IndexEnd;
        // Widens the range by up to three characters on each side, stopping at the text edge or
        // before a line break. With text "abcdefghij" and Pos 4..5, this gives PosSnippet 1..8 and
        // WrongSnippet "bcdefghi", inclusive at both ends.
        var lenAppend = 3;
        for (int i = 0; i < lenAppend && indexBegin > 0 && checkContent[indexBegin.Value - 1] != '\r' && checkContent[indexBegin.Value - 1] != '\n'; i++)
        {
            indexBegin = indexBegin - 1;
        }
        for (int i = 0; i < lenAppend && indexEnd < checkContent.Length - 1 && checkContent[indexEnd.Value + 1] != '\r' && checkContent[indexEnd.Value + 1] != '\n'; i++)
        {
            indexEnd = indexEnd + 1;
        }
        PosSnippet = new CheckDataPos() { IndexBegin = indexBegin, IndexEnd = indexEnd };
        // A null IndexBegin or IndexEnd skips the loops and fails this test, so PosSnippet holds
        // nulls and WrongSnippet keeps its old value.
        if (indexBegin >= 0 && indexEnd >= 0)
        {
            WrongSnippet = checkContent.Substring(indexBegin.Value, indexEnd.Value - indexBegin.Value + 1);
        }
    }

    public List<string> GetInsertText()
    {
        if (this.ActionType == ActionType.Insert)
        {
            // IndexInsert is absolute, so subtracting IndexBegin gives an offset inside Wrong. For
            // example, Wrong "ab" at IndexBegin 10 with IndexInsert 11 gives offset 1 and returns
            // ["a", suggestion, "b"], using only the first word of the first suggestion.
            var index = this.IndexInsert - this.Pos?.IndexBegin;
            var textInsert = this.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word;
            if (string.IsNullOrEmpty(this.Wrong) || index == null || string.IsNullOrEmpty(textInsert))
            {
                return default;
            }

            return new List<string>() { this.Wrong.Substring(0, index.Value), textInsert, this.Wrong.Substring(index.Value) };
        }

        return default;
    }
}
