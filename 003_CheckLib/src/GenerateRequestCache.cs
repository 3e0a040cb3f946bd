namespace CheckLib
{
    /// <summary>
    /// 表示指令生成的请求参数缓存数据结构，用于封装生成任务的上下文信息
    /// </summary>
    public class GenerateRequestCache
    {
        /// <summary>
        /// 参考文本内容（输入的原始文本）
        /// </summary>
        public string ReferenceText { get; set; }

        /// <summary>
        /// 参考文本的 MD5 哈希值（用于缓存匹配优化）
        /// </summary>
        public string ReferenceTextMD5 { get; set; }

        /// <summary>
        /// 生成命令的类型标识
        /// </summary>
        public CommandName GenerateCommandName { get; set; }

        /// <summary>
        /// 指定生成内容的字符长度（可为空，表示不限制）
        /// </summary>
        public int? GenerateTextLength { get; set; }

        /// <summary>
        /// 命令执行的约束条件（如跳过空格，换行符等特殊条件）
        /// </summary>
        public string CommandRequirement { get; set; }

        /// <summary>
        /// 收到的响应结果文本，也可视为生成的文本
        /// </summary>
        public string GeneratedText { get; set; }
    }
}
