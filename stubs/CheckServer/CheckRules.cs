// Stand-in for the proofreading service: plain rules computed from the posted text, chosen by the
// posted command names.
using System.Text.RegularExpressions;
using CheckLib;

namespace CheckServer;

internal static class CheckRules
{
    delegate IEnumerable<CheckResult> Rule(string text);

    static readonly Rule[] General = [FullWidthPunctuation, DoubledWord, SentenceStartCase, MissingSentenceEnd];

    static readonly Dictionary<CommandName, Rule[]> ByCommand = new()
    {
        [CommandName.修正标点] = [FullWidthPunctuation, MissingSentenceEnd],
        [CommandName.修正大小写] = [SentenceStartCase],
        [CommandName.修正逻辑错误] = [DoubledWord],
        [CommandName.分子式修正] = [FormulaSubscript],
    };

    /// <summary>Every other command name is a general check and runs the general rules.</summary>
    public static List<CheckResult> Check(string text, CommandName[] commands) =>
        commands.SelectMany(c => ByCommand.GetValueOrDefault(c, General)).Distinct()
            .SelectMany(rule => rule(text)).OrderBy(r => r.Pos.IndexBegin).ToList();

    static CheckResult Finding(string text, int begin, int length, ActionType action, string suggestion, string message, string rule, int? indexInsert = null)
    {
        var result = new CheckResult
        {
            Wrong = text.Substring(begin, length),
            Pos = new CheckDataPos { IndexBegin = begin, IndexEnd = begin + length - 1 },
            ActionType = action,
            IndexInsert = indexInsert,
            SuggestList = [new SuggestWord { Words = [new SuggestOneWord { Word = suggestion }], Message = message }],
            Message = message,
            ErrorLevel = ErrorLevel.Warning,
            RuleInfo = new RuleInfo { ID = rule, Name = rule, Description = message, ErrorLevel = nameof(ErrorLevel.Warning), Version = "1", LanguageId = "zh" },
        };
        result.ExpandSnippet(text);
        return result;
    }

    static bool IsCjk(char c) => c is >= '\u4e00' and <= '\u9fff' or >= '\u3400' and <= '\u4dbf';

    /// <summary>ASCII punctuation between two CJK characters: 天气好,我们 → 天气好，我们.</summary>
    static IEnumerable<CheckResult> FullWidthPunctuation(string text)
    {
        const string ascii = ",.;:?!", full = "，。；：？！";
        for (int i = 1; i < text.Length - 1; i++)
            if (ascii.IndexOf(text[i]) is var k and >= 0 && IsCjk(text[i - 1]) && IsCjk(text[i + 1]))
                yield return Finding(text, i, 1, ActionType.Replace, full[k].ToString(), "中文之间应使用全角标点", "full-width-punctuation");
    }

    static readonly string DoubledChars = "的地得了是在和与也就都把被";

    /// <summary>A word or a function character written twice: "the the" → "the", 我的的书 → 我的书.</summary>
    static IEnumerable<CheckResult> DoubledWord(string text)
    {
        foreach (Match m in Regex.Matches(text, @"\b([A-Za-z]+)(\s+)\1\b", RegexOptions.IgnoreCase))
            yield return Finding(text, m.Groups[2].Index, m.Length - m.Groups[1].Length, ActionType.Delete, "", "重复的词", "doubled-word");
        for (int i = 1; i < text.Length; i++)
            if (text[i] == text[i - 1] && DoubledChars.Contains(text[i]))
                yield return Finding(text, i, 1, ActionType.Delete, "", "重复的字", "doubled-word");
    }

    /// <summary>A lower-case word that starts an English sentence: "it rains. we stay" → "We".</summary>
    static IEnumerable<CheckResult> SentenceStartCase(string text)
    {
        foreach (Match m in Regex.Matches(text, @"(?<=(?:^|[.!?]\s+|[。！？]\s*))(?<!\b(?:e\.g|i\.e|etc|vs)\.\s+)[a-z]+\b", RegexOptions.Multiline))
            yield return Finding(text, m.Index, 1, ActionType.Replace, char.ToUpperInvariant(m.Value[0]).ToString(), "英文句首应大写", "sentence-start-case");
    }

    /// <summary>A line with clauses that ends without a sentence end: 天晴，我们去公园 → 天晴，我们去公园。</summary>
    static IEnumerable<CheckResult> MissingSentenceEnd(string text)
    {
        foreach (Match m in Regex.Matches(text, @"(?<![^\r\n])[^\r\n]*[，,；;][^\r\n]*?(\w)[ \t]*(?![^\r\n])"))
        {
            var last = m.Groups[1];
            yield return Finding(text, last.Index, 1, ActionType.Insert, IsCjk(last.Value[0]) ? "。" : ".", "句子缺少结束标点", "missing-sentence-end", last.Index + 1);
        }
    }

    /// <summary>Digits of a chemical formula written as subscripts: H2O → H₂O.</summary>
    static IEnumerable<CheckResult> FormulaSubscript(string text)
    {
        foreach (Match m in Regex.Matches(text, @"(?<![A-Za-z0-9])(?=[A-Za-z]*\d)(?:[A-Z][a-z]?\d*){2,}(?![A-Za-z0-9])"))
            yield return Finding(text, m.Index, m.Length, ActionType.Replace, string.Concat(m.Value.Select(c => char.IsDigit(c) ? (char)('₀' + c - '0') : c)), "分子式中的数字应为下标", "formula-subscript");
    }
}
