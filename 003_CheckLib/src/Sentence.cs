/*
 * Static helpers that cut text at sentence boundaries. SentenceEndings holds the strong breaks,
 * and WeakSentenceEndings holds commas and line breaks that splitting falls back on. Both arrays
 * are settable statics shared by every caller. GetTextPrev keeps a tail, GetTextFirst keeps a
 * head, and SplitCheckText covers the whole text with consecutive blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CheckLib
{
    public class Sentence
    {
        public static char[] SentenceEndings { get; set; } = new[] { '。', '!', '?', '！', '？' };
        public static char[] WeakSentenceEndings { get; set; } = new[] { '，', ',', '\n', '\r' };

        /// <summary>
        /// 获取最后指定长度的文本，但是保证文本开头在句子结尾之后
        /// </summary>
        /// <param name="text"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string GetTextPrev(string text, int maxLength)
        {
            if (!string.IsNullOrEmpty(text) && text.Length > maxLength)
            {
                // The scan starts where the last maxLength characters begin, so the result never
                // exceeds maxLength; e.g. "ab。cdef" with 5 starts at index 2, finds '。', and
                // returns "cdef".
                int minLength = text.Length - maxLength;
                int i = minLength;
                for (; i < text.Length; i++)
                {
                    if (SentenceEndings.Contains(text[i]))
                    {
                        i++;
                        break;
                    }
                }
                // No ending in the tail, or one only at the last character, falls back to the
                // plain last maxLength characters.
                if (i >= text.Length)
                {
                    return text.Substring(Math.Max(0, text.Length - maxLength));
                }
                return text.Substring(i);
            }
            return text;
        }

        /// <summary>
        /// 获取第一个指定长度的文本块，但是保证文本结尾是句子结尾
        /// </summary>
        /// <param name="text"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string GetTextFirst(string text, int maxLength)
        {
            // text must not be null. Example: "ab。cdef" with maxLength 5 scans back from index 4,
            // finds '。' at 2, and returns "ab。"; with no ending it returns the first maxLength
            // characters.
            if (text.Length > maxLength)
            {
                // 判断在maxLength之间是否有句子结尾字符
                for (int i = maxLength - 1; i >= 0; i--)
                {
                    if (SentenceEndings.Contains(text[i]))
                    {
                        maxLength = i + 1;
                        break;
                    }
                }
                return text.Substring(0, maxLength);
            }
            return text;
        }

        /// <summary>
        /// 将检查文本分割成每块指定长度，但每个块的文本结尾是指定句子结尾
        /// </summary>
        /// <param name="text"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static List<string> SplitCheckText(string text, int maxLength)
        {
            List<string> blocks = new List<string>();
            int start = 0;
            while (start < text.Length)
            {
                int chunkLength = Math.Min(maxLength, text.Length - start);
                string chunk = text.Substring(start, chunkLength);

                // Only a full-size chunk that is not the last and does not already end on a
                // sentence ending gets shortened.
                if (chunkLength == maxLength && start + chunkLength < text.Length && !SentenceEndings.Contains(text[start + chunkLength - 1]))
                {
                    int lastEndIndex = chunk.LastIndexOfAny(SentenceEndings);
                    if (lastEndIndex == -1)
                    {
                        lastEndIndex = chunk.LastIndexOfAny(WeakSentenceEndings);
                    }
                    if (lastEndIndex != -1)
                    {
                        // Example: "一二。三四五六" with maxLength 4 cuts the first chunk "一二。三" back to
                        // "一二。", and the remaining four characters form the last block.
                        chunkLength = lastEndIndex + 1;
                        chunk = text.Substring(start, chunkLength);
                    }
                }

                blocks.Add(chunk);
                // Blocks are never empty, and joined together they give back the text exactly;
                // maxLength must be at least 1, because a zero length never advances start.
                start += chunkLength;
            }

            return blocks;
        }
    }
}
