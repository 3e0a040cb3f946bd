namespace CheckLib.Generate
{
    /// <summary>
    /// 生成文本请求参数
    /// </summary>
    public class GenerateRequest:RequestBase
    {
        /// <summary>
        /// 参考文本
        /// </summary>
        public string ReferenceText { get; set; }
        /// <summary>
        /// 生成文本命令
        /// </summary>
        public CommandName GenerateCommandName { get; set; }
        /// <summary>
        /// 生成文本长度
        /// </summary>
        public int? GenerateTextLength { get; set; }
        /// <summary>
        /// 生成文本命令参数：文本正面，文本负面
        /// </summary>
        public string CommandRequirement { get; set; }
    }
}
