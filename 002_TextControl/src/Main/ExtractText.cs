/*
 * Turns .docx and .rtf files into plain text. GetText picks a reader by the lowercased extension.
 * GetDocxText reads the main XML part of the zip package paragraph by paragraph. GetRtfText runs
 * one pass over the RTF source, tracking which groups to skip and which escaped bytes still wait
 * to be decoded. Any other extension, or a package with no document part, gives an empty string,
 * which RichTextBox treats as "read the file as plain text".
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace TextControl.Main
{
    /// <summary>
    /// 提取文档文件（.docx、.rtf）的文本；其他文件返回空串
    /// </summary>
    public static class ExtractText
    {
        /// <summary>
        /// Element names are compared as W plus a local name, so only elements in the
        /// WordprocessingML namespace count.
        /// </summary>
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public static string GetText(string path)
        {
            // Lowercasing lets ".DOCX" match, and a path without an extension gives "" and lands
            // in the default case.
            switch (Path.GetExtension(path)?.ToLowerInvariant())
            {
                case ".docx":
                    return GetDocxText(path);
                case ".rtf":
                    // Latin-1 maps each byte to the char with the same code, so no byte is lost
                    // before the RTF syntax is scanned.
                    return GetRtfText(File.ReadAllText(path, Encoding.Latin1));
                default:
                    return "";
            }
        }

        private static string GetDocxText(string path)
        {
            using var zip = ZipFile.OpenRead(path);
            var entry = zip.GetEntry("word/document.xml");
            if (entry == null)
                return "";
            XDocument doc;
            using (var stream = entry.Open())
                doc = XDocument.Load(stream);
            var sb = new StringBuilder();
            // Paragraphs are joined with one '\n' and none is put before the first, so paragraphs
            // "A" and "B" give "A\nB".
            foreach (var p in doc.Descendants(W + "p"))
            {
                if (sb.Length > 0)
                    sb.Append('\n');
                foreach (var e in p.Descendants())
                {
                    // Only text, tab and break elements add output, so run formatting and every
                    // other element are passed over.
                    if (e.Name == W + "t")
                        sb.Append(e.Value);
                    else if (e.Name == W + "tab")
                        sb.Append('\t');
                    else if (e.Name == W + "br" || e.Name == W + "cr")
                        sb.Append('\n');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drops control words, groups that are not body text (font and colour tables, \* groups,
        /// pictures), and turns \par, \line, \tab, \'hh and \uN into text.
        /// </summary>
        private static string GetRtfText(string rtf)
        {
            // Registering the code-pages provider lets GetEncoding return Windows code pages such
            // as 1252, which .NET Core does not have built in.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var encoding = Encoding.GetEncoding(1252);
            var sb = new StringBuilder();
            // Consecutive \'hh bytes are collected and decoded together, so a character spread
            // over two bytes in a double-byte code page comes out whole. Flush runs before any
            // other output to keep the order.
            var bytes = new List<byte>();
            // Holds the skip state saved at each '{' and restored at its '}', so "{\fonttbl ...}"
            // stops skipping once its group closes.
            var skipGroups = new Stack<bool>();
            bool skip = false;
            int uc = 1, pendingSkip = 0;
            void Flush()
            {
                if (bytes.Count > 0)
                    sb.Append(encoding.GetString(bytes.ToArray()));
                bytes.Clear();
            }
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{' || c == '}')
                {
                    Flush();
                    if (c == '{')
                        skipGroups.Push(skip);
                    else if (skipGroups.Count > 0)
                        skip = skipGroups.Pop();
                    pendingSkip = 0;
                }
                else if (c == '\\' && i + 1 < rtf.Length)
                {
                    char n = rtf[++i];
                    if (n == '\'' && i + 2 < rtf.Length)
                    {
                        if (pendingSkip > 0) { pendingSkip--; i += 2; continue; }
                        if (!skip)
                            bytes.Add(byte.Parse(rtf.AsSpan(i + 1, 2), NumberStyles.HexNumber));
                        i += 2;
                        continue;
                    }
                    Flush();
                    // Control symbols: \* skips the rest of its group, \\ \{ \} give the literal
                    // character, \~ a no-break space, and any other symbol is dropped.
                    if (!char.IsLetter(n))
                    {
                        if (n == '*')
                            skip = true;
                        else if (!skip && (n == '\\' || n == '{' || n == '}'))
                            sb.Append(n);
                        else if (!skip && n == '~')
                            sb.Append('\u00a0');
                        continue;
                    }
                    int start = i;
                    while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                    string word = rtf[start..i];
                    int numStart = i;
                    if (i < rtf.Length && rtf[i] == '-') i++;
                    while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                    int? arg = i > numStart ? int.Parse(rtf[numStart..i]) : null;
                    if (i >= rtf.Length || rtf[i] != ' ') i--;
                    switch (word)
                    {
                        case "fonttbl": case "colortbl": case "stylesheet": case "info": case "pict": case "header": case "footer":
                            skip = true;
                            break;
                        case "ansicpg" when arg != null:
                            encoding = Encoding.GetEncoding(arg.Value);
                            break;
                        case "uc" when arg != null:
                            uc = arg.Value;
                            break;
                        case "u" when arg != null:
                            if (!skip)
                                sb.Append((char)(arg.Value < 0 ? arg.Value + 65536 : arg.Value));
                            pendingSkip = uc;
                            break;
                        case "par": case "line":
                            if (!skip) sb.Append('\n');
                            break;
                        case "tab":
                            if (!skip) sb.Append('\t');
                            break;
                    }
                }
                else if (c == '\r' || c == '\n')
                {
                }
                else if (pendingSkip > 0)
                    pendingSkip--;
                else if (!skip)
                {
                    // Pending escaped bytes are decoded before the plain character so the text
                    // keeps its order.
                    Flush();
                    sb.Append(c);
                }
            }
            // Decodes bytes left over when the text ends on a \'hh escape.
            Flush();
            return sb.ToString();
        }
    }
}
