/*
 * Streams generated text from a server in small chunks and keeps an in-memory cache of up to 30
 * finished results. The cache is keyed by the reference text's MD5 plus the other request
 * parameters. One shared instance holds a single cancellation source, so starting a new generation
 * or calling Cancel cancels the stream already running. On a cache miss it requires login, builds
 * a request filled in by CheckerClient, and posts it asking for an event stream. Where synchronous
 * Send is unsupported it falls back to blocking on SendAsync, and it caches the full text only
 * when the stream ends.
 */
using CheckLib.Generate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace CheckLib
{
    /// <summary>
    /// 说明: 生成文本的客户端接口
    /// 备注：使用此客户端前先登录客户端UserClient.Instance.Login
    /// </summary>
    public class GenerateClient
    {
        /// <summary>
        /// Created once when the type initializes; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly GenerateClient _instance = new GenerateClient();
        public static GenerateClient Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _instance; }
        }
        private GenerateClient()
        {
            mGenerateRequestCacheList = new List<GenerateRequestCache>();
        }

        /// <summary>
        /// Source for the generation now running; null before the first generation and after
        /// Cancel.
        /// </summary>
        CancellationTokenSource? mCts = null;
        /// <summary>
        /// Ordered oldest first, so eviction at the front removes the earliest finished result.
        /// </summary>
        private List<GenerateRequestCache> mGenerateRequestCacheList;

        /// <summary>
        /// 生成文本的URL地址
        /// </summary>
        private string? mUrlGenerate;
        public string? UrlGenerate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mUrlGenerate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mUrlGenerate = value; }
        }
        /// <summary>
        /// 生成指定长度文字的接口
        /// </summary>
        /// <param name="referenceText">参考文字</param>
        /// <param name="generateType">生成指令</param>
        /// <param name="generateTextLength">目标长度范围</param>
        /// <param name="commandRequirement">生成额外指令</param>
        /// <param name="forceReGenerate">强制重新生成，不调用CheckMdb5进行校验, 目前仅用于用于指令需求的情况</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async IAsyncEnumerable<string> GenerateTextAsync
        (
            string referenceText, 
            CommandName generateType, 
            int? generateTextLength,
            string commandRequirement,
            bool forceReGenerate)
        {
            // 记录CheckMd5值
            string checkMd5 = "";
            // 计算referenceText的md5值，用于判断和缓存的referenceText是否相同
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // A null reference text is hashed as an empty string.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(referenceText ?? "");
                byte[] hash = md5.ComputeHash(bytes);
                // Turns the 16 hash bytes into 32 lowercase hex characters, e.g. bytes AB 01
                // become "AB-01", then "ab01".
                checkMd5 = BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
            // 如果只有新生成文本的需求,则期望跳过缓存部分
            if(!forceReGenerate)
            {
                // 检索缓存中是否已经存在结果,有的话进行直接反馈
                var genCacheCheck = mGenerateRequestCacheList.FirstOrDefault(x =>
                    x.ReferenceTextMD5 == checkMd5 &&
                    x.ReferenceText == referenceText &&
                    x.GenerateCommandName == generateType &&
                    x.GenerateTextLength == generateTextLength &&
                    x.CommandRequirement == commandRequirement);
                // A cache hit returns the whole stored text as one piece. It skips the login check
                // and cancels an earlier generation too.
                if (genCacheCheck != null)
                {
                    if (mCts != null) mCts.Cancel();
                    yield return genCacheCheck.GeneratedText ?? "";
                    yield break;
                }

            }
            // 取消上一次文本生成任务
            if (mCts != null) mCts.Cancel();
            // Cancelling the old source makes any earlier enumeration throw on its next
            // cancellation check or read. This one then runs under its own new token only.
            mCts = new CancellationTokenSource();
            // Captured locally so a later call replacing mCts does not change the token this
            // enumeration checks.
            var token = mCts.Token;
            // Because this is an async iterator, the exception surfaces on the first MoveNextAsync
            // rather than at the call. By then the previous generation has already been cancelled.
            if (!UserClient.Instance.IsLogin())  // 如果没有登录，则抛出异常
                throw new Exception("请先使用账号登录");
            var request = new CheckLib.Generate.GenerateRequest
            {
                ReferenceText = referenceText,
                GenerateCommandName= generateType,
                GenerateTextLength = generateTextLength,
                CommandRequirement = commandRequirement,
            };
            // Must run before serialization on the next lines so the filled fields reach the
            // request body.
            CheckerClient.FillCheckRequest(request);
            var client = new HttpClient();
            var transferJsonContent = CheckerClient.GetHttpContent(request);
            using var httpRequest = CreatePostEventStreamRequest(UrlGenerate ?? "", transferJsonContent);
            // 获取单次的流结果
            HttpResponseMessage response;
            try
            {
                // ResponseHeadersRead returns once headers arrive, letting the body be read piece
                // by piece below.
                response = client.Send(httpRequest, HttpCompletionOption.ResponseHeadersRead, token);
            }
            catch (PlatformNotSupportedException)
            {
                // iOS WASM 下回退到同步实现
                // 注意：HttpRequestMessage 不能重复发送，需要重新创建
                using var syncRequest = CreatePostEventStreamRequest(UrlGenerate ?? "", transferJsonContent);
                // The same content object is attached to this second message.
                response = IosWasmSend(client, syncRequest, token);
            }
            // A failure status reads the whole body as text for the error message, and nothing is
            // cached.
            if (!response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync(token);
                throw new Exception($"后台服务状态错误.\n Status: {response.StatusCode}\n 服务器反馈: {responseBody}");
            }
            var responseStream = await response.Content.ReadAsStreamAsync(token);
            try
            {
                using var reader = new StreamReader(responseStream);
                // ReadBlockAsync fills the buffer until 10 chars or end of stream. A 23-char body
                // yields chunks of 10, 10 and 3, then a read of 0.
                var buffer = new Memory<char>(new char[10]);
                int charsRead = 0;
                string outputResult = "";
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    charsRead = await reader.ReadBlockAsync(buffer, token);
                    // Zero chars means end of stream, the only point where a result is cached. A
                    // cancelled or failed stream throws first, so partial text is never stored.
                    if (charsRead == 0)
                    {
                        // 本次生成结果写入缓存
                        mGenerateRequestCacheList.Add(new GenerateRequestCache()
                        {
                            ReferenceText = referenceText,
                            ReferenceTextMD5 = checkMd5,
                            GenerateCommandName = generateType,
                            GenerateTextLength = generateTextLength,
                            CommandRequirement = commandRequirement,
                            GeneratedText = outputResult
                        });
                        // Keeps the cache at no more than 30 entries. A forced regeneration adds a
                        // new entry even when a matching one already exists.
                        if (mGenerateRequestCacheList.Count > 30)
                            mGenerateRequestCacheList.RemoveAt(0);
                        break;
                    }
                    // A short read only happens at end of stream; the shortened buffer then takes
                    // the final zero-length read.
                    if (charsRead < buffer.Length)
                        buffer = buffer.Slice(0, charsRead);

                    // Copies the chars into a new string for the caller; outputResult accumulates
                    // the same text for the cache.
                    var output = buffer.ToString();
                    outputResult += buffer.ToString();
                    yield return output;
                }
            }
            finally
            {
                // Runs also when the consumer stops enumerating early or a cancellation throws.
                if (responseStream is not null)
                    await responseStream.DisposeAsync();
            }


        }

        /// <summary>
        /// Send a request by blocking on SendAsync, using ResponseHeadersRead to avoid buffering.
        /// Fallback for platforms where HttpClient.Send throws PlatformNotSupportedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HttpResponseMessage IosWasmSend(HttpClient client, HttpRequestMessage request, CancellationToken ct) => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).GetAwaiter().GetResult();


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HttpRequestMessage CreatePostEventStreamRequest(string? uri, HttpContent? content)
        {
            // Only the Accept header asks for an event stream; the body is read above as plain
            // characters without event parsing.
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Headers = { Accept = { new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/event-stream") } },
                Content = content
            };
        }
        /// <summary>
        /// 取消当前文本生成任务
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Cancel()
        {
            if (mCts != null) mCts.Cancel();
            // Cleared so the next generation has no earlier source to cancel.
            mCts = null;
        }

    }
}
