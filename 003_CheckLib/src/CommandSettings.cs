/*
 * Classifies every registered command name as Generate, Transform, Check or Predict through one
 * static dictionary, and resolves a name to its setting on demand. A collection initializer fills
 * the table once, when the class is first used, and every caller in the process then shares it.
 * GetCommandSetting reads whatever dictionary the public setter currently holds, so replacing the
 * table changes the answer for every later call. A name with no entry is never given a default
 * type and the lookup throws instead, so a new CommandName member also needs a matching entry
 * here.
 */
using System.Collections.Generic;

namespace CheckLib
{
    /// <summary>
    /// Both members are static, so an instance of this class holds no data of its own. The table
    /// and the lookup are reached through the class name and are the same for every caller.
    /// </summary>
    public class CommandSettings
    {
        /// <summary>
        /// Each value's CommandName repeats its own key, so a setting handed out by the lookup
        /// reports the name it was stored under; copying a line and changing only the key would
        /// break that pairing. The initializer calls Add for every pair, so listing a key twice
        /// throws ArgumentException while the static initializer runs. The runtime surfaces that as
        /// a TypeInitializationException on first use, and every later access throws again. The
        /// type comes from each entry, not its position: 整理成表格 follows the three Predict entries
        /// yet is Generate, and ClientLogin is Check.
        /// </summary>
        public static Dictionary<CommandName, CommandSetting> AllCommandSettings { get; set; } = new Dictionary<CommandName, CommandSetting>
        {
            {CommandName.按要求生成, new CommandSetting{CommandName = CommandName.按要求生成, CommandType = CommandType.Generate}},
            {CommandName.解释, new CommandSetting{CommandName = CommandName.解释, CommandType = CommandType.Generate}},
            {CommandName.生成总结, new CommandSetting{CommandName = CommandName.生成总结, CommandType = CommandType.Generate}},
            {CommandName.扩写, new CommandSetting{CommandName = CommandName.扩写, CommandType = CommandType.Generate}},
            {CommandName.创建大纲, new CommandSetting{CommandName = CommandName.创建大纲, CommandType = CommandType.Generate}},
            {CommandName.回复邮件, new CommandSetting{CommandName = CommandName.回复邮件, CommandType = CommandType.Generate}},
            {CommandName.模仿引文, new CommandSetting{CommandName = CommandName.模仿引文, CommandType = CommandType.Generate}},

            {CommandName.悲伤, new CommandSetting{CommandName= CommandName.悲伤, CommandType = CommandType.Transform}},
            {CommandName.担心, new CommandSetting{CommandName= CommandName.担心, CommandType = CommandType.Transform}},
            {CommandName.愤怒, new CommandSetting{CommandName= CommandName.愤怒, CommandType = CommandType.Transform}},
            {CommandName.尴尬, new CommandSetting{CommandName= CommandName.尴尬, CommandType = CommandType.Transform}},
            {CommandName.感激, new CommandSetting{CommandName= CommandName.感激, CommandType = CommandType.Transform}},
            {CommandName.鼓舞人心, new CommandSetting{CommandName= CommandName.鼓舞人心, CommandType = CommandType.Transform}},
            {CommandName.好奇, new CommandSetting{CommandName= CommandName.好奇, CommandType = CommandType.Transform}},
            {CommandName.悔恨, new CommandSetting{CommandName= CommandName.悔恨, CommandType = CommandType.Transform}},
            {CommandName.紧迫的, new CommandSetting{CommandName= CommandName.紧迫的, CommandType = CommandType.Transform}},
            {CommandName.惊讶, new CommandSetting{CommandName= CommandName.惊讶, CommandType = CommandType.Transform}},
            {CommandName.警告, new CommandSetting{CommandName= CommandName.警告, CommandType = CommandType.Transform}},
            {CommandName.敬畏, new CommandSetting{CommandName= CommandName.敬畏, CommandType = CommandType.Transform}},
            {CommandName.恐惧, new CommandSetting{CommandName= CommandName.恐惧, CommandType = CommandType.Transform}},
            {CommandName.快乐, new CommandSetting{CommandName= CommandName.快乐, CommandType = CommandType.Transform}},
            {CommandName.困惑, new CommandSetting{CommandName= CommandName.困惑, CommandType = CommandType.Transform}},
            {CommandName.乐观, new CommandSetting{CommandName= CommandName.乐观, CommandType = CommandType.Transform}},
            {CommandName.批判的, new CommandSetting{CommandName= CommandName.批判的, CommandType = CommandType.Transform}},
            {CommandName.谦逊, new CommandSetting{CommandName= CommandName.谦逊, CommandType = CommandType.Transform}},
            {CommandName.钦佩, new CommandSetting{CommandName= CommandName.钦佩, CommandType = CommandType.Transform}},
            {CommandName.轻松, new CommandSetting{CommandName= CommandName.轻松, CommandType = CommandType.Transform}},
            {CommandName.热切, new CommandSetting{CommandName= CommandName.热切, CommandType = CommandType.Transform}},
            {CommandName.热情的, new CommandSetting{CommandName= CommandName.热情的, CommandType = CommandType.Transform}},
            {CommandName.失望, new CommandSetting{CommandName= CommandName.失望, CommandType = CommandType.Transform}},
            {CommandName.随意, new CommandSetting{CommandName= CommandName.随意, CommandType = CommandType.Transform}},
            {CommandName.坦率, new CommandSetting{CommandName= CommandName.坦率, CommandType = CommandType.Transform}},
            {CommandName.同情, new CommandSetting{CommandName= CommandName.同情, CommandType = CommandType.Transform}},
            {CommandName.喜爱, new CommandSetting{CommandName= CommandName.喜爱, CommandType = CommandType.Transform}},
            {CommandName.欣赏, new CommandSetting{CommandName= CommandName.欣赏, CommandType = CommandType.Transform}},
            {CommandName.兴奋, new CommandSetting{CommandName= CommandName.兴奋, CommandType = CommandType.Transform}},
            {CommandName.厌恶, new CommandSetting{CommandName= CommandName.厌恶, CommandType = CommandType.Transform}},
            {CommandName.幽默, new CommandSetting{CommandName= CommandName.幽默, CommandType = CommandType.Transform}},
            {CommandName.中立, new CommandSetting{CommandName= CommandName.中立, CommandType = CommandType.Transform}},
            {CommandName.自信, new CommandSetting{CommandName= CommandName.自信, CommandType = CommandType.Transform}},
            {CommandName.尽量改善, new CommandSetting{CommandName= CommandName.尽量改善, CommandType = CommandType.Transform}},
            {CommandName.缩短简化, new CommandSetting{CommandName= CommandName.缩短简化, CommandType = CommandType.Transform}},
            {CommandName.更详细, new CommandSetting{CommandName= CommandName.更详细, CommandType = CommandType.Transform}},
            {CommandName.使语言流畅, new CommandSetting{CommandName= CommandName.使语言流畅, CommandType = CommandType.Transform}},
            {CommandName.更专业, new CommandSetting{CommandName= CommandName.更专业, CommandType = CommandType.Transform}},
            {CommandName.更学术, new CommandSetting{CommandName= CommandName.更学术, CommandType = CommandType.Transform}},
            {CommandName.更通俗, new CommandSetting{CommandName= CommandName.更通俗, CommandType = CommandType.Transform}},
            {CommandName.更直接明了, new CommandSetting{CommandName= CommandName.更直接明了, CommandType = CommandType.Transform}},
            {CommandName.更正式, new CommandSetting{CommandName= CommandName.更正式, CommandType = CommandType.Transform}},
            {CommandName.改写成短句, new CommandSetting{CommandName= CommandName.改写成短句, CommandType = CommandType.Transform}},
            {CommandName.转为文言文, new CommandSetting{CommandName= CommandName.转为文言文, CommandType = CommandType.Transform}},
            {CommandName.转为繁体字, new CommandSetting{CommandName= CommandName.转为繁体字, CommandType = CommandType.Transform}},
            {CommandName.翻译为英文, new CommandSetting{CommandName= CommandName.翻译为英文, CommandType = CommandType.Transform}},
            {CommandName.翻译为中文, new CommandSetting{CommandName= CommandName.翻译为中文, CommandType = CommandType.Transform}},

            {CommandName.通用检查, new CommandSetting{CommandName = CommandName.通用检查, CommandType = CommandType.Check}},
            {CommandName.分子式修正, new CommandSetting{CommandName = CommandName.分子式修正, CommandType = CommandType.Check}},
            {CommandName.修正大小写, new CommandSetting{CommandName = CommandName.修正大小写, CommandType = CommandType.Check}},
            {CommandName.修正标点, new CommandSetting{CommandName = CommandName.修正标点, CommandType = CommandType.Check}},
            {CommandName.修正逻辑错误, new CommandSetting{CommandName = CommandName.修正逻辑错误, CommandType = CommandType.Check}},

            {
                CommandName.PredictPart, new CommandSetting{CommandName = CommandName.PredictPart, CommandType = CommandType.Predict}
            },
            {
                CommandName.PredictSentence, new CommandSetting{CommandName = CommandName.PredictSentence, CommandType = CommandType.Predict}
            },
            {
                CommandName.PredictParagraph, new CommandSetting{CommandName = CommandName.PredictParagraph, CommandType = CommandType.Predict}
            },
            {CommandName.整理成表格, new CommandSetting{CommandName = CommandName.整理成表格, CommandType = CommandType.Generate}},

            {CommandName.MakeSimple, new CommandSetting{CommandName = CommandName.MakeSimple, CommandType = CommandType.Transform}},
            {CommandName.ToTenCharacters, new CommandSetting{CommandName = CommandName.ToTenCharacters, CommandType = CommandType.Generate}},
            {CommandName.ToOneHundredCharactersYSPW, new CommandSetting{CommandName = CommandName.ToOneHundredCharactersYSPW, CommandType = CommandType.Generate}},
            {CommandName.ToMail, new CommandSetting{CommandName = CommandName.ToMail, CommandType = CommandType.Generate}},
            {CommandName.ToDescription, new CommandSetting{CommandName = CommandName.ToDescription, CommandType = CommandType.Generate}},
            {CommandName.FixRequire, new CommandSetting{CommandName = CommandName.FixRequire, CommandType = CommandType.Generate}},
            {CommandName.FixMultiLine, new CommandSetting{CommandName = CommandName.FixMultiLine, CommandType = CommandType.Generate}},
            {CommandName.FixOneLine, new CommandSetting{CommandName = CommandName.FixOneLine, CommandType = CommandType.Generate}},
            {CommandName.FixContent, new CommandSetting{CommandName = CommandName.FixContent, CommandType = CommandType.Generate}},
            {CommandName.FixQuestion, new CommandSetting{CommandName = CommandName.FixQuestion, CommandType = CommandType.Generate}},
            {CommandName.FixGuidance, new CommandSetting{CommandName = CommandName.FixGuidance, CommandType = CommandType.Generate}},
            {CommandName.FixShading, new CommandSetting{CommandName = CommandName.FixShading, CommandType = CommandType.Generate}},
            {CommandName.FixParenthesis, new CommandSetting{CommandName = CommandName.FixParenthesis, CommandType = CommandType.Generate}},
            {CommandName.FixMultiParenthesisOneLine, new CommandSetting{CommandName = CommandName.FixMultiParenthesisOneLine, CommandType = CommandType.Generate}},
            {CommandName.FixMultiParenthesisMultiLine, new CommandSetting{CommandName = CommandName.FixMultiParenthesisMultiLine, CommandType = CommandType.Generate}},
            {CommandName.RepairQuestionTitle, new CommandSetting{CommandName = CommandName.RepairQuestionTitle, CommandType = CommandType.Generate}},
            {CommandName.RepairQuestionOptions, new CommandSetting{CommandName = CommandName.RepairQuestionOptions, CommandType = CommandType.Generate}},
            {CommandName.RepairQuestionResolve, new CommandSetting{CommandName = CommandName.RepairQuestionResolve, CommandType = CommandType.Generate}},
            {CommandName.RepairQuestionGuidance, new CommandSetting{CommandName = CommandName.RepairQuestionGuidance, CommandType = CommandType.Generate}},
            {CommandName.RepairAnswerToCorrect, new CommandSetting{CommandName = CommandName.RepairAnswerToCorrect, CommandType = CommandType.Generate}},
            {CommandName.RevertOfflineQuestion, new CommandSetting{CommandName = CommandName.RevertOfflineQuestion, CommandType = CommandType.Generate}},
            {CommandName.RevertLatexAnswer, new CommandSetting{CommandName = CommandName.RevertLatexAnswer, CommandType = CommandType.Generate}},
            {CommandName.RevertAnswerShareset, new CommandSetting{CommandName = CommandName.RevertAnswerShareset, CommandType = CommandType.Generate}},
            {CommandName.RevertOnlineNoAccess, new CommandSetting{CommandName = CommandName.RevertOnlineNoAccess, CommandType = CommandType.Generate}},
            {CommandName.RevertExpiredNoAccess, new CommandSetting{CommandName = CommandName.RevertExpiredNoAccess, CommandType = CommandType.Generate}},
            {CommandName.RevertBugAccess, new CommandSetting{CommandName = CommandName.RevertBugAccess, CommandType = CommandType.Generate}},
            {CommandName.RevertLowVersion, new CommandSetting{CommandName = CommandName.RevertLowVersion, CommandType = CommandType.Generate}},
            {CommandName.RevertReloadPage, new CommandSetting{CommandName = CommandName.RevertReloadPage, CommandType = CommandType.Generate}},
            {CommandName.RevertChangePlatform, new CommandSetting{CommandName = CommandName.RevertChangePlatform, CommandType = CommandType.Generate}},
            {CommandName.RevertClearCache, new CommandSetting{CommandName = CommandName.RevertClearCache, CommandType = CommandType.Generate}},
            {CommandName.BusShortEmail, new CommandSetting{CommandName = CommandName.BusShortEmail, CommandType = CommandType.Generate}},
            {CommandName.BusReqShortEmail, new CommandSetting{CommandName = CommandName.BusReqShortEmail, CommandType = CommandType.Generate}},
            {CommandName.Rhymes, new CommandSetting{CommandName = CommandName.Rhymes, CommandType = CommandType.Generate}},
            {CommandName.Limerick, new CommandSetting{CommandName = CommandName.Limerick, CommandType = CommandType.Generate}},
            {CommandName.QA68, new CommandSetting{CommandName = CommandName.QA68, CommandType = CommandType.Generate}},
            {CommandName.QAXingquan, new CommandSetting{CommandName = CommandName.QAXingquan, CommandType = CommandType.Generate}},
            {CommandName.QAXingquanRhyme, new CommandSetting{CommandName = CommandName.QAXingquanRhyme, CommandType = CommandType.Generate}},
            {CommandName.QAGenius, new CommandSetting{CommandName = CommandName.QAGenius, CommandType = CommandType.Generate}},
            {CommandName.QAGeniusRhyme, new CommandSetting{CommandName = CommandName.QAGeniusRhyme, CommandType = CommandType.Generate}},
            {CommandName.QATrendon, new CommandSetting{CommandName = CommandName.QATrendon, CommandType = CommandType.Generate}},
            {CommandName.ReplyQuestion, new CommandSetting{CommandName = CommandName.ReplyQuestion, CommandType = CommandType.Generate}},
            {CommandName.Continue, new CommandSetting{CommandName = CommandName.Continue, CommandType = CommandType.Generate}},
            {CommandName.Polish, new CommandSetting{CommandName = CommandName.Polish, CommandType = CommandType.Transform}},
            {CommandName.Expand, new CommandSetting{CommandName = CommandName.Expand, CommandType = CommandType.Generate}},
            {CommandName.Summarize, new CommandSetting{CommandName = CommandName.Summarize, CommandType = CommandType.Generate}},
            {CommandName.Translate, new CommandSetting{CommandName = CommandName.Translate, CommandType = CommandType.Transform}},
            {CommandName.Rewrite, new CommandSetting{CommandName = CommandName.Rewrite, CommandType = CommandType.Transform}},
            {CommandName.ToFormal, new CommandSetting{CommandName = CommandName.ToFormal, CommandType = CommandType.Transform}},
            {CommandName.ToColloquial, new CommandSetting{CommandName = CommandName.ToColloquial, CommandType = CommandType.Transform}},
            {CommandName.Outline, new CommandSetting{CommandName = CommandName.Outline, CommandType = CommandType.Generate}},
            {CommandName.Title, new CommandSetting{CommandName = CommandName.Title, CommandType = CommandType.Generate}},
            {CommandName.Comment, new CommandSetting{CommandName = CommandName.Comment, CommandType = CommandType.Generate}},
            {CommandName.Explain, new CommandSetting{CommandName = CommandName.Explain, CommandType = CommandType.Generate}},
            {CommandName.Generate, new CommandSetting{CommandName = CommandName.Generate, CommandType = CommandType.Generate}},

            {CommandName.CheckText, new CommandSetting{CommandName = CommandName.CheckText, CommandType = CommandType.Check}},
            {CommandName.CheckAll, new CommandSetting{CommandName = CommandName.CheckAll, CommandType = CommandType.Check}},
            {CommandName.HelpCheck, new CommandSetting{CommandName = CommandName.HelpCheck, CommandType = CommandType.Check}},
            {CommandName.MicroBlogCheck, new CommandSetting{CommandName = CommandName.MicroBlogCheck, CommandType = CommandType.Check}},
            {CommandName.OfficialDocCheck, new CommandSetting{CommandName = CommandName.OfficialDocCheck, CommandType = CommandType.Check}},
            {CommandName.Check, new CommandSetting{CommandName = CommandName.Check, CommandType = CommandType.Check}},
            {CommandName.ClientLogin, new CommandSetting{CommandName = CommandName.ClientLogin, CommandType = CommandType.Check}},
        };

        /// <summary>
        /// Returns the setting stored under commandName in the current table, so AllCommandSettings
        /// alone decides the answer and this method adds no rule of its own. Traced on the initial
        /// table: Polish finds its entry and yields CommandType Transform, Expand yields Generate,
        /// PredictSentence yields Predict, and CheckAll yields Check. The name passed in is also
        /// the name on the returned setting, because each initial entry's CommandName matches its
        /// key. The method does no other check on the argument; a replacement table with mismatched
        /// pairs would be returned from as it stands.
        /// </summary>
        public static CommandSetting GetCommandSetting(CommandName commandName)
        {
            // TryGetValue tests and fetches in one hash lookup and does not throw for an absent
            // key, which lets the miss be reported below with the command's name instead of as a
            // bare KeyNotFoundException from the indexer. If AllCommandSettings has been set to
            // null, this call throws NullReferenceException before any lookup takes place.
            if (AllCommandSettings.TryGetValue(commandName, out var commandSetting))
            {
                // The value goes back exactly as stored, so two calls with the same name return
                // the same stored value.
                return commandSetting;
            }

            // Reached for any CommandName with no entry, including one dropped by replacing the
            // table. The message comes from the enum's ToString, so it shows the member name, or
            // the bare number for a value cast from an integer that matches no member. Throwing
            // here, rather than returning a default setting, keeps a command from being handled
            // under a type it was never given.
            throw new System.ArgumentException($"CommandName {commandName} not found");
        }
    }
}
