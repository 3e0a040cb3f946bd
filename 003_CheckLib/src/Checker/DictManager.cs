/*
 * Keeps one good-word set for the whole process behind a lazily created DictManager singleton and
 * persists it as a text file with one word per line. SetDictConfig has to run first: it stores the
 * config whose file name SaveGoodWord and AddGoodWord reuse, and loads that file into the shared
 * WordDict. AddGoodWord changes the set in memory only, and nothing reaches disk until
 * SaveGoodWord writes the whole set back. A WordDict load replaces its words only when the file
 * exists, so a missing file keeps whatever is already in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CheckLib.Checker
{
    /// <summary>
    /// 词典管理器
    /// </summary>
    public class DictManager
    {
        /// <summary>
        /// Created on the first read of Instance; every caller then shares this one object and its
        /// GoodWordDict.
        /// </summary>
        static DictManager _instance;
        /// <summary>
        /// 词典全局管理实现单例模式
        /// </summary>
        public static DictManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DictManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain a manager.
        /// </summary>
        private DictManager()
        {
        }

        /// <summary>
        /// 全局良性词典
        /// </summary>
        public WordDict GoodWordDict { get; set; } = null;

        private DictConfig _dictConfig = null;
        /// <summary>
        /// 词典初始化配置
        /// </summary>
        public void SetDictConfig(DictConfig dictConfig)
        {
            _dictConfig = dictConfig;
            // The saved white list is read now, so findings rejected before stay unmarked.
            GoodWordDict ??= new WordDict();
            // A null config or file name passes a null path, and LoadFromFile then leaves the set
            // unchanged; a second call with an existing file replaces the words already held.
            GoodWordDict.LoadFromFile(dictConfig?.GoodWordDictFileName);
        }

        /// <summary>
        /// 保存良性词典
        /// </summary>
        public void SaveGoodWord()
        {
            GoodWordDict?.SaveToFile(_dictConfig?.GoodWordDictFileName);
        }

        /// <summary>
        /// 增加良性词
        /// </summary>
        /// <param name="word"></param>
        public void AddGoodWord(string word)
        {
            // Without a config the word is dropped, and only a trace message records it.
            if (_dictConfig == null)
            {
                System.Diagnostics.Trace.TraceError("DictManager._dictConfig is null，please call SetDictConfig first.");
                return;
            }
            // GoodWordDict has a public setter, so it can be null here even after SetDictConfig.
            if (GoodWordDict == null)
            {
                GoodWordDict = new WordDict();
                GoodWordDict.LoadFromFile(_dictConfig.GoodWordDictFileName);
            }

            if (GoodWordDict != null && !string.IsNullOrEmpty(word))
            {
                // The word lives only in memory until SaveGoodWord is called.
                GoodWordDict.AddWordEntry(word);
            }
        }
    }

    /// <summary>
    /// 词典
    /// </summary>
    public class WordDict
    {
        private HashSet<string> _words;

        /// <summary>
        /// 初始化一个空词典
        /// </summary>
        public WordDict()
        {
            _words = new HashSet<string>();
        }

        /// <summary>
        /// 增加词条
        /// </summary>
        /// <param name="word">词语</param>
        public void AddWordEntry(string word)
        {
            // Adding a duplicate leaves the set unchanged; lookups use the default string
            // comparer, which is case-sensitive.
            if (_words.Contains(word))
            {
                return;
            }
            _words.Add(word);
        }

        /// <summary>
        /// 删除一个词条
        /// </summary>
        /// <param name="word"></param>
        public void RemoveWordEntry(string word)
        {
            _words.Remove(word);
        }

        /// <summary>
        /// 判断是否包含指定词
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public bool HasWord(string word) 
        {
            return _words.Contains(word);
        }

        /// <summary>
        /// 保存词典到指定文件
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                System.Diagnostics.Trace.TraceError("GoodWord FilePath do not set.");
                return;
            }
            // The file is overwritten, and each word is followed by CRLF in the set's enumeration
            // order, which is not sorted.
            using (StreamWriter sw = new System.IO.StreamWriter(filePath))
            {
                StringBuilder sb = new StringBuilder();
                // 遍历所有词条并输出
                foreach (string word in _words)
                {
                    sb.Append(word + "\r\n");
                }
                sw.Write(sb.ToString());
            }
        }

        /// <summary>
        /// 从指定文件加载词典
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadFromFile(string filePath)
        {
            // 检查文件是否存在
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return;
            }

            // Clearing comes after the existence check, so a missing file never empties the
            // dictionary.
            _words.Clear();
            // 读取文件内容
            using (var reader = new StreamReader(filePath))
            {
                // Each line is trimmed, so surrounding spaces are not stored, and a blank line
                // becomes an empty-string entry.
                while (reader.ReadLine() is { } readLine)
                {
                    // 将读取的行添加到词典中
                    _words.Add(readLine.Trim());
                }
            }
        }
    }
}
