/*
 * The exception type the task list's RunAsync catches and shows by its Message. Neither
 * constructor sets ExecuteType; it stays null until assigned.
 */
using System;

namespace GARTELIX.Domain.Exceptions
{
    /// <summary>
    /// 备份执行异常
    /// </summary>
    public class BackupExecuteException : Exception
    {
        public BackupExecuteException(string message) : base(message)
        {
        }

        public BackupExecuteException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// 执行类型（Backup、Restore 等）
        /// </summary>
        public string ExecuteType { get; set; }
    }
}
