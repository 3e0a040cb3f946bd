namespace TextControl {
    /// <summary>
    /// One proofreading finding plus a switch; once disabled it is no longer underlined.
    /// </summary>
    public class CheckResultModel {
        /// <summary>
        /// 校对结果
        /// </summary>
        public CheckLib.CheckResult CheckResult { get; set; }

        /// <summary>
        /// 该结果是否有效
        /// </summary>
        public bool IsEnable { get; set; } = true;
    }
}
