namespace CheckLib.Generate
{
    /// <summary>
    /// 生成文本请求结果
    /// </summary>
    public class GenerateResult
    {
        /// <summary>
        /// 生成的文本
        /// </summary>
        public string GenerateText { get; set; }
    }
}
