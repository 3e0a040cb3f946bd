namespace TextControl {
    /// <summary>
    /// 错别字的标记
    /// </summary>
    public class CheckResultMark {
        /// <summary>
        /// 作用的结果
        /// </summary>
        public CheckResultModel CheckResultModel { get; set; }

        /// <summary>
        /// 当前行开始位置
        /// </summary>
        public int IndexBegin { get; set; } = -1;

        /// <summary>
        /// 当前行结束位置
        /// </summary>
        public int IndexEnd { get; set; } = -1;
    }
}
