/*
 * Defines the enums that label commands: the command kind, a four-step severity scale, an edit
 * action with alias names, and a long list of command names. Many command names carry a
 * DescriptionAttribute text that reflection on the enum field can read, while the rest have none.
 * Apart from the two ActionType aliases, every value is implicit, so each member's number comes
 * from its position in its enum.
 */
namespace CheckLib
{
    /// <summary>
    /// Values run 0 to 3 in declaration order, so adding a member in the middle renumbers every
    /// member after it.
    /// </summary>
    public enum CommandType
    {
        Generate,
        Transform,
        Predict,
        Check
    }
    /// <summary>
    /// None is 0 and Error is 3, so the default of the type is None and numeric comparisons follow
    /// the listed order.
    /// </summary>
    public enum ErrorLevel
    {
        None,
        Suggestion,
        Warning,
        Error
    }
    /// <summary>
    /// Only four distinct values exist here: None 0, Replace 1, Delete 2, Insert 3.
    /// </summary>
    public enum ActionType
    {
        None,
        Replace,
        Delete,
        Insert,
        /// <summary>
        /// Remove and InsertAfter are aliases, not new values, so a switch cannot list both names
        /// of one value. ToString on value 2 may give either Delete or Remove.
        /// </summary>
        Remove = Delete,
        InsertAfter = Insert,
    }
    /// <summary>
    /// Numbering starts at 0 with 按要求生成 and 解释 is 1. Inserting or reordering members changes the
    /// number of every member after it, which matters wherever these values are kept as integers.
    /// </summary>
    public enum CommandName
    {
        /// <summary>
        /// Has no Description, so a DescriptionAttribute lookup on this field returns null.
        /// </summary>
        按要求生成,
        /// <summary>
        /// The Description text is separate from the identifier: reflection on the field returns
        /// the text, while ToString returns only the member name.
        /// </summary>
        [System.ComponentModel.Description("赋予段落和各级标题更合适的名称,不是问题")]
        解释,
        [System.ComponentModel.Description("生成总结,只写结论和创新,尽量不含实验数据和比较")]
        生成总结,
        [System.ComponentModel.Description("在提供上下文的前提下,参考上下文大纲和格式,扩写或改写当前段落,为其它段落的写作提供参考")]
        扩写,
        [System.ComponentModel.Description("创建大纲,按大量合理的层级创建大纲以梳理上下文,大纲应完整而且不带有创作者个人意见的倾向性")]
        创建大纲,
        [System.ComponentModel.Description("参考提供的上下文回复邮件：需要提供邮件内容和非常具体的回复要求,否则不要使用")]
        回复邮件,
        [System.ComponentModel.Description("按用户要求模仿引文")]
        模仿引文,
        [System.ComponentModel.Description("按用户要求表达一种悲伤的语气")]
        悲伤,
        [System.ComponentModel.Description("按用户要求表达一种担心的语气")]
        担心,
        [System.ComponentModel.Description("按用户要求表达一种愤怒的语气")]
        愤怒,
        [System.ComponentModel.Description("按用户要求表达一种尴尬的语气")]
        尴尬,
        [System.ComponentModel.Description("按用户要求表达一种感激的语气")]
        感激,
        [System.ComponentModel.Description("按用户要求表达一种鼓舞人心的语气")]
        鼓舞人心,
        [System.ComponentModel.Description("按用户要求表达一种好奇的语气")]
        好奇,
        [System.ComponentModel.Description("按用户要求表达一种悔恨的语气")]
        悔恨,
        [System.ComponentModel.Description("按用户要求表达一种紧迫的语气")]
        紧迫的,
        [System.ComponentModel.Description("按用户要求表达一种惊讶的语气")]
        惊讶,
        [System.ComponentModel.Description("按用户要求表达一种警告的语气")]
        警告,
        [System.ComponentModel.Description("按用户要求表达一种敬畏的语气")]
        敬畏,
        [System.ComponentModel.Description("按用户要求表达一种恐惧的语气")]
        恐惧,
        [System.ComponentModel.Description("按用户要求表达一种快乐的语气")]
        快乐,
        [System.ComponentModel.Description("按用户要求表达一种困惑的语气")]
        困惑,
        [System.ComponentModel.Description("按用户要求表达一种乐观的语气")]
        乐观,
        [System.ComponentModel.Description("按用户要求表达一种批判的语气")]
        批判的,
        [System.ComponentModel.Description("按用户要求表达一种谦逊的语气")]
        谦逊,
        [System.ComponentModel.Description("按用户要求表达一种钦佩的语气")]
        钦佩,
        [System.ComponentModel.Description("按用户要求表达一种轻松的语气")]
        轻松,
        [System.ComponentModel.Description("按用户要求表达一种热切的语气")]
        热切,
        [System.ComponentModel.Description("按用户要求表达一种热情的语气")]
        热情的,
        [System.ComponentModel.Description("按用户要求表达一种失望的语气")]
        失望,
        [System.ComponentModel.Description("按用户要求表达一种随意的语气")]
        随意,
        [System.ComponentModel.Description("按用户要求表达一种坦率的语气")]
        坦率,
        [System.ComponentModel.Description("按用户要求表达一种同情的语气")]
        同情,
        [System.ComponentModel.Description("按用户要求表达一种喜爱的语气")]
        喜爱,
        [System.ComponentModel.Description("按用户要求表达一种欣赏的语气")]
        欣赏,
        [System.ComponentModel.Description("按用户要求表达一种兴奋的语气")]
        兴奋,
        [System.ComponentModel.Description("按用户要求表达一种厌恶的语气")]
        厌恶,
        [System.ComponentModel.Description("按用户要求表达一种幽默的语气")]
        幽默,
        [System.ComponentModel.Description("按用户要求表达一种中立的语气")]
        中立,
        [System.ComponentModel.Description("按用户要求表达一种自信的语气")]
        自信,
        [System.ComponentModel.Description("尽量改善")]
        尽量改善,
        [System.ComponentModel.Description("缩短简化")]
        缩短简化,
        [System.ComponentModel.Description("更详细")]
        更详细,
        [System.ComponentModel.Description("使语言流畅")]
        使语言流畅,
        [System.ComponentModel.Description("更专业：语言更精准,用词、语义和语法更专业精准")]
        更专业,
        [System.ComponentModel.Description("更学术：句式更复杂,语言更修辞性,而非描述性")]
        更学术,
        [System.ComponentModel.Description("更通俗")]
        更通俗,
        [System.ComponentModel.Description("更直接明了")]
        更直接明了,
        [System.ComponentModel.Description("更正式")]
        更正式,
        [System.ComponentModel.Description("改写成短句")]
        改写成短句,
        [System.ComponentModel.Description("转为文言文")]
        转为文言文,
        [System.ComponentModel.Description("转为繁体字")]
        转为繁体字,
        [System.ComponentModel.Description("翻译为英文")]
        翻译为英文,
        [System.ComponentModel.Description("翻译为中文")]
        翻译为中文,
        [System.ComponentModel.Description("根据语言自动选择内置的检查项目检查")]
        通用检查,
        [System.ComponentModel.Description("分子式修正")]
        分子式修正,
        [System.ComponentModel.Description("修正大小写错误")]
        修正大小写,
        [System.ComponentModel.Description("修正标点错误")]
        修正标点,
        [System.ComponentModel.Description("修正逻辑错误")]
        修正逻辑错误,
        /// <summary>
        /// The three Predict members have no Description. Every member from here to the end is the
        /// same, apart from 整理成表格.
        /// </summary>
        PredictPart,
        PredictSentence,
        PredictParagraph,
        [System.ComponentModel.Description("整理成表格:从上下文提取信息放到表格里")]
        整理成表格,
        // Generate-window commands (Checker.UI WindowManager.GenerateCommandItems) and the
        // check commands of the float bar and the Writer.
        MakeSimple,
        ToTenCharacters,
        ToOneHundredCharactersYSPW,
        ToMail,
        ToDescription,
        FixRequire,
        FixMultiLine,
        FixOneLine,
        FixContent,
        FixQuestion,
        FixGuidance,
        FixShading,
        FixParenthesis,
        FixMultiParenthesisOneLine,
        FixMultiParenthesisMultiLine,
        RepairQuestionTitle,
        RepairQuestionOptions,
        RepairQuestionResolve,
        RepairQuestionGuidance,
        RepairAnswerToCorrect,
        RevertOfflineQuestion,
        RevertLatexAnswer,
        RevertAnswerShareset,
        RevertOnlineNoAccess,
        RevertExpiredNoAccess,
        RevertBugAccess,
        RevertLowVersion,
        RevertReloadPage,
        RevertChangePlatform,
        RevertClearCache,
        BusShortEmail,
        BusReqShortEmail,
        Rhymes,
        Limerick,
        QA68,
        QAXingquan,
        QAXingquanRhyme,
        QAGenius,
        QAGeniusRhyme,
        QATrendon,
        ReplyQuestion,
        Continue,
        Polish,
        Expand,
        Summarize,
        Translate,
        Rewrite,
        ToFormal,
        ToColloquial,
        Outline,
        Title,
        Comment,
        Explain,
        /// <summary>
        /// Generate and Check also exist in CommandType, but the two enums are distinct types with
        /// different numbers behind these names, so comparing them needs a cast and gives no match.
        /// </summary>
        Generate,
        CheckText,
        CheckAll,
        HelpCheck,
        MicroBlogCheck,
        OfficialDocCheck,
        Check,
        /// <summary>
        /// As the last member it has the highest value, so appending new names after it keeps all
        /// existing numbers unchanged.
        /// </summary>
        ClientLogin,
    }
}
