/*
 * Guesses how a file on disk should be opened. IsHexFile samples its first 512 bytes and calls it
 * binary when an unprintable control byte appears, unless a Unicode byte order mark marks it as
 * text. DetectFileEncoding samples up to 4080 bytes, asks the Ude charset detector for an encoding
 * name and maps it to an Encoding. The two are independent and keep no state between calls.
 */
using System.IO;
using System.Text;
using Ude;

namespace EditorCore {
    public static class FileDetect {
        /// <summary>
        /// 判断是否是乱码文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsHexFile(string fileName) {
            if (string.IsNullOrWhiteSpace(fileName)) {
                return false;
            }
            // A missing file, like a blank name, is reported as not binary rather than throwing.
            if (!File.Exists(fileName)) {
                return false;
            }

            try {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                    byte[] header = new byte[512];
                    // Short files fill only part of the buffer; every check uses bytesRead, so
                    // zeros past the end are never examined. An empty file reads 0 bytes and falls
                    // through to false.
                    int bytesRead = fs.Read(header, 0, header.Length);

                    // 检查文本文件的 BOM 标记
                    if (bytesRead >= 2) {
                        // UTF-16 LE BOM
                        if (header[0] == 0xFF && header[1] == 0xFE) {
                            return false;
                        }
                        // UTF-16 BE BOM
                        if (header[0] == 0xFE && header[1] == 0xFF) {
                            return false;
                        }
                        // UTF-8 BOM
                        if (bytesRead >= 3) {
                            if (header[0] == 0xEF && header[1] == 0xBB && header[2] == 0xBF) {
                                return false;
                            }
                            // UTF-32 BOM
                            if (bytesRead >= 4) {
                                if (header[0] == 0xFF && header[1] == 0xFE && header[2] == 0x00 && header[3] == 0x00) {
                                    return false;
                                }
                                if (header[0] == 0x00 && header[1] == 0x00 && header[2] == 0xFE && header[3] == 0xFF) {
                                    return false;
                                }
                            }
                        }
                    }

                    // 检查控制字符
                    for (int i = 0; i < bytesRead; i++) {
                        var byteV = header[i];
                        // 遇到不可打印的控制字符，可以认为是二进制文件
                        if (byteV < 32 && byteV != 9 && byteV != 10 && byteV != 13) {
                            return true;
                        }
                    }

                    return false;
                }
            }
            catch {
                // Read errors such as a locked or inaccessible file are treated as text.
                return false;
            }
        }

        public static Encoding DetectFileEncoding(string filePath) {
            // 必须先注册编码提供程序以支持 GB18030 和 GB2312
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Unlike IsHexFile there is no existence check, so a missing path throws from the
            // FileStream constructor.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                var detector = new CharsetDetector();
                byte[] buffer = new byte[4080];
                int length = fs.Read(buffer, 0, buffer.Length);

                detector.Feed(buffer, 0, length);
                // DataEnd tells the detector the sample is complete so it settles on a Charset;
                // when it cannot decide, Charset stays null and the method returns null.
                detector.DataEnd();

                Encoding detectedEncoding = null;

                if (detector.Charset != null) {
                    try {
                        // 使用Encoding.GetEncoding直接从Charset获取编码，以兼容GB18030等编码
                        detectedEncoding = Encoding.GetEncoding(detector.Charset);
                    }
                    catch {
                        // A charset name that .NET cannot map falls back to UTF-8.
                        detectedEncoding = Encoding.UTF8;
                    }
                    // && binds tighter than ||: any ASCII result is replaced, while UTF-8 is
                    // replaced only when the sample does not start with the EF BB BF preamble, so
                    // files that had a BOM keep an encoding that writes one.
                    if (detectedEncoding is ASCIIEncoding || detectedEncoding is UTF8Encoding && !buffer.AsSpan(0, length).StartsWith(Encoding.UTF8.Preamble)) {
                        // Plain ASCII and UTF-8 without a BOM are treated as UTF-8 without a BOM, so
                        // non-ASCII text added later can still be saved and no BOM is added.
                        detectedEncoding = new UTF8Encoding(false);
                    }
                }

                return detectedEncoding;
            }
        }
    }
}
