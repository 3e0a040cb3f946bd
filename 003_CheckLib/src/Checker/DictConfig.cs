namespace CheckLib.Checker
{
    /// <summary>
    /// 词典加载配置
    /// </summary>
    public class DictConfig
    {
        /// <summary>
        /// 良好词典（不告警）文件名，格式：多词时用换行隔开
        /// </summary>
        public string GoodWordDictFileName { get; set; }
    }
}
