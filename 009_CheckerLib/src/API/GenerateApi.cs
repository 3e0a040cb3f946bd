/*
 * Streams generated text from a server for a reference text and instruction, and keeps finished
 * results in an in-memory cache. Unless regeneration is forced, a matching cache entry is returned
 * as one chunk. Otherwise the previous stream's token is cancelled, a new one is created, the
 * login is checked, and the request is POSTed. The body is then read in blocks of up to 10
 * characters, and each block is yielded and appended to a running result. The singleton's token
 * source and cache list are shared by every caller and by Cancel.
 */
using CheckLib.Generate;
using Checker.Lib.Config;
using Checker.Lib.Utils;
using CheckLib;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;

namespace Checker.Lib.API
{
    /// <summary>
    /// 内容生成服务客户端。
    /// </summary>
    public class GenerateApi
    {
        /// <summary>
        /// The constructor is private, so every caller shares this instance's token source and
        /// cache.
        /// </summary>
        private static readonly GenerateApi _instance = new GenerateApi();
        public static GenerateApi Instance => _instance;

        /// <summary>
        /// Token of the generation now streaming; each uncached request replaces it and Cancel sets
        /// it to null.
        /// </summary>
        CancellationTokenSource? tokenSource = null;

        /// <summary>
        /// Finished results, oldest first: entries are appended when a stream ends and the first is
        /// removed once the count passes 30.
        /// </summary>
        List<GenerateRequestCache>? generateRequestCacheList = null;

        private GenerateApi()
        {
            generateRequestCacheList = new List<GenerateRequestCache>();
        }

        /// <summary>
        /// 获取流式生成内容
        /// </summary>
        /// <exception cref="Exception"></exception>
        public async IAsyncEnumerable<string> GenerateTextAsync(
            string referenceText,
            CommandName generateType,
            int? generateTextLength,
            string commandRequirement,
            bool forceReGenerate)
        {
            // The lowercase hex MD5 of the UTF-8 text (null counts as empty) gives 32 characters,
            // e.g. bytes AB-CD… become "abcd…", compared before the full text.
            using var md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = Encoding.UTF8.GetBytes(referenceText ?? "");
            byte[] hash = md5.ComputeHash(inputBytes);
            var referenceTextMd5 = BitConverter.ToString(hash).Replace("-", "").ToLower();

            //如果有缓存，直接返回缓存
            if (!forceReGenerate)
            {
                // All five fields must match, including a null length; FirstOrDefault takes the
                // oldest match, and forced runs still append, so duplicates can build up.
                var cache = generateRequestCacheList!.FirstOrDefault(x =>
                    x.ReferenceTextMD5 == referenceTextMd5
                    && x.ReferenceText == referenceText
                    && x.GenerateCommandName == generateType
                    && x.GenerateTextLength == generateTextLength
                    && x.CommandRequirement == commandRequirement);
                if (cache != null)
                {
                    tokenSource?.Cancel();
                    yield return cache.GeneratedText ?? "";
                    yield break;
                }
            }

            // Starting a new request cancels whichever generation is still streaming, so only the
            // latest call keeps running; cache hits above cancel it too.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
            // The new source exists before the login check, so a failed login has still cancelled
            // the older stream.
            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;

            if (!User.Instance.IsLogin())
            {
                throw new Exception("没有登录，无法进行内容生成");
            }

            var request = new GenerateRequest
            {
                ReferenceText = referenceText,
                GenerateCommandName = generateType,
                GenerateTextLength = generateTextLength,
                CommandRequirement = commandRequirement,
            };

            // FillCheckRequest gets the request before GetHttpContent turns it into the body, so
            // anything it sets is sent.
            CheckerApi.FillCheckRequest(request);

            var httpClient = new HttpClient();

            var httpContent = CheckerApi.GetHttpContent(request);
            using var req = GenerateApi.CreatePostEventStreamRequest(ConstDefine.UrlGenerate, httpContent);
            HttpResponseMessage response;
            try
            {
                // ResponseHeadersRead returns once headers arrive, letting the body be read while
                // it streams rather than after full buffering.
                response = httpClient.Send(req, HttpCompletionOption.ResponseHeadersRead, token);
            }
            catch (PlatformNotSupportedException)
            {
                // HttpClient will not send one request message twice, so a new message wraps the
                // same content for the async fallback.
                using var req2 = GenerateApi.CreatePostEventStreamRequest(ConstDefine.UrlGenerate, httpContent);
                response = GenerateApi.SendSync(httpClient, req2, token);
            }
            if (!response.IsSuccessStatusCode)
            {
                // A failed status reads the whole body as text and puts it, with the status code,
                // into the exception.
                string errorResponse = await response.Content!.ReadAsStringAsync(token);
                throw new Exception($"请求服务器出错，错误码：{response.StatusCode}, {errorResponse}");
            }


            await using System.IO.Stream? stream = await response.Content!.ReadAsStreamAsync(token);
            using (var reader = new StreamReader(stream))
            {
                // ReadBlockAsync fills all 10 characters unless the stream ends, so only the last
                // block is shorter.
                Memory<char> buffer = new Memory<char>(new char[10]);
                int charsRead;
                string generatedText = "";
#pragma warning disable CS0612
                while (true)
                {
                    // Checked on every pass, on this stream's own token, so that Cancel or a newer
                    // request stops this loop between chunks.
                    token.ThrowIfCancellationRequested();
                    charsRead = await reader.ReadBlockAsync(buffer, token);

                    // Only a stream read to its end is cached; a cancelled or failed one leaves no
                    // entry.
                    if (charsRead == 0)
                    {
                        // 检索到末尾。
                        //将资料生成生成结果加入缓存
                        this.generateRequestCacheList!.Add(new GenerateRequestCache
                        {
                            ReferenceText = referenceText,
                            ReferenceTextMD5 = referenceTextMd5,
                            GenerateCommandName = generateType,
                            GenerateTextLength = generateTextLength,
                            CommandRequirement = commandRequirement,
                            GeneratedText = generatedText
                        });
                        //只保留最近30次生成结果
                        if (this.generateRequestCacheList!.Count > 30)
                        {
                            // Adding a 31st entry makes the count 31, so index 0, the oldest, is
                            // dropped.
                            this.generateRequestCacheList!.RemoveAt(0);
                        }

                        break;
                    }
                    if (charsRead < buffer.Length)
                    {
                        // Without the slice, a final 3-character read after a full block would
                        // also emit 7 stale characters.
                        buffer = buffer.Slice(0, charsRead);
                    }

                    generatedText += buffer.ToString();
                    yield return buffer.ToString();
                }
#pragma warning restore CS0612
            }
            yield break;
        }

        /// <summary>
        /// Runs the async send and blocks the caller until the response headers arrive.
        /// </summary>
        private static HttpResponseMessage SendSync(HttpClient httpClient, HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The body is read as raw characters and yielded unchanged; no event-stream framing is
        /// parsed here.
        /// </summary>
        public static HttpRequestMessage CreatePostEventStreamRequest(string uri, HttpContent content)
        {
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Headers =
                {
                    Accept =
                    {
                        new MediaTypeWithQualityHeaderValue("text/event-stream")
                    }
                },
                Content = content
            };
        }

        /// <summary>
        /// 取消所有生成内容
        /// </summary>
        public void Cancel()
        {
            // The streaming loop throws OperationCanceledException on its next pass, and with the
            // field null the next request has nothing to cancel.
            this.tokenSource?.Cancel();
            this.tokenSource = null;
        }
    }
}
