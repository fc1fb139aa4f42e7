/*
 * Small HTTP client bound to one base address and timeout. PostJsonAsync sends an object as JSON
 * and reads the reply as T. DownloadFileAsync streams a response body to a file and reports
 * progress after each chunk. Both throw HttpRequestException on a non-success status before
 * reading the body.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace RalteRix.Shared.Net
{
    /// <summary>
    /// Web API 客户端
    /// </summary>
    public class WebApiClient
    {
        /// <summary>
        /// Web defaults write camelCase names and match names case-insensitively when reading, so a
        /// Code property pairs with a code field.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private readonly HttpClient _httpClient;

        public WebApiClient(string baseUrl, int timeoutSeconds)
        {
            // Each instance owns its own HttpClient, and the timeout applies to every request it
            // sends.
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromSeconds(timeoutSeconds),
            };
        }

        /// <summary>
        /// POST JSON 并读取 JSON 结果
        /// </summary>
        public async Task<T> PostJsonAsync<T>(string path, object body)
        {
            // A relative path resolves against BaseAddress. With a base ending in /api/, the path
            // x lands at /api/x; with a base ending in /api, x replaces that segment and lands at
            // /x.
            using (var response = await _httpClient.PostAsJsonAsync(path, body, JsonOptions))
            {
                // A non-2xx status throws here, before the body is read.
                response.EnsureSuccessStatusCode();
                // A body that is JSON null gives default(T).
                return await response.Content.ReadFromJsonAsync<T>(JsonOptions);
            }
        }

        /// <summary>
        /// 下载文件，进度回调：已读字节、总字节、百分比（0-100）
        /// </summary>
        /// <returns>保存路径</returns>
        public async Task<string> DownloadFileAsync(string url, string savePath, Action<long, long, double> progress = null)
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
            // rather than buffered in memory.
            using (var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                // -1 marks a response without Content-Length.
                long totalBytes = response.Content.Headers.ContentLength ?? -1;
                Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                using (var source = await response.Content.ReadAsStreamAsync())
                using (var target = File.Create(savePath))
                {
                    var buffer = new byte[81920];
                    long bytesRead = 0;
                    int count;
                    // Each pass reads up to the buffer size and writes exactly what arrived, until
                    // ReadAsync returns 0 at the end of the stream.
                    while ((count = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, count);
                        bytesRead += count;
                        // For example, 40960 of 81920 bytes gives 50.0. With no known length the
                        // percent stays 0 while the byte count still grows.
                        progress?.Invoke(bytesRead, totalBytes, totalBytes > 0 ? bytesRead * 100.0 / totalBytes : 0);
                    }
                }
            }
            // Reached only after both streams are closed, so the file is complete when the path is
            // returned.
            return savePath;
        }
    }
}
