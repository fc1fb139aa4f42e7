/*
 * Envelope of an API reply: code, message and payload. IsSucc is true only for 200, so any other
 * code, even another 2xx, counts as failure.
 */
namespace RalteRix.Shared.Entities
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// 状态码，200 为成功
        /// </summary>
        public int Code { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        public bool IsSucc()
        {
            return Code == 200;
        }
    }
}
