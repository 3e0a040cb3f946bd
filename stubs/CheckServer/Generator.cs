// Stand-in for the text generation service: no language model can be had here, so the answer is
// computed plainly from the reference text, the command and its requirement.
using System.Text.RegularExpressions;
using CheckLib;
using CheckLib.Generate;

namespace CheckServer;

internal static class Generator
{
    public static string Generate(GenerateRequest request)
    {
        var text = (request.ReferenceText ?? "").Trim();
        var sentences = Regex.Split(text, @"(?<=[。！？!?.])\s*").Where(s => s.Length > 0).ToArray();
        var name = request.GenerateCommandName;
        var result = name switch
        {
            CommandName.Summarize or CommandName.生成总结 or CommandName.MakeSimple or CommandName.缩短简化 or CommandName.ToTenCharacters
                or CommandName.Title or CommandName.改写成短句 => sentences.FirstOrDefault() ?? "",
            CommandName.Outline or CommandName.创建大纲 => string.Join("\n", sentences.Select((s, i) => $"{i + 1}. {s}")),
            CommandName.PredictPart or CommandName.PredictSentence or CommandName.PredictParagraph or CommandName.Continue
                => sentences.LastOrDefault() ?? "",
            _ => $"【{name}】{(string.IsNullOrEmpty(request.CommandRequirement) ? "" : request.CommandRequirement + "：")}{text}",
        };
        return request.GenerateTextLength is > 0 and var n && result.Length > n ? result[..n] : result;
    }
}
