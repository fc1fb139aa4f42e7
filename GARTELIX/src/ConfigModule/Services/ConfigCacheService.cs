/*
 * Holds every backup task in one in-memory list, read once from BackupTasks.json under the backup
 * root when the service is built, and rewrites the whole file after each add, update or delete.
 * Readers get the cached task objects themselves. Changes made to a task reached through
 * GetTaskById or GetAllTasks reach the file only when a later write saves the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GARTELIX.Domain.Constants;
using GARTELIX.Domain.Entities;
using RalteRix.Shared.Helpers;

namespace GARTELIX.ConfigModule.Services
{
    /// <summary>
    /// 配置缓存服务：备份任务（含备份版本）保存在备份根目录的 JSON 文件中
    /// </summary>
    public class ConfigCacheService
    {
        private readonly string _configPath = PathHelper.Combine(BackupConst.BackupRootPath, "BackupTasks.json");
        private readonly List<BackupTask> _tasks;

        public ConfigCacheService()
        {
            _tasks = FileHelper.Exists(_configPath)
                ? JsonSerializer.Deserialize<List<BackupTask>>(File.ReadAllText(_configPath))
                : new List<BackupTask>();
        }

        public List<BackupTask> GetAllTasks()
        {
            // Copies the list but not the tasks: callers can add or remove entries without
            // touching the cache, yet the task objects are shared.
            return _tasks.ToList();
        }

        /// <summary>
        /// 返回缓存中的实例，不存在时返回 null
        /// </summary>
        public BackupTask GetTaskById(string taskId)
        {
            return _tasks.FirstOrDefault(x => x.TaskId == taskId);
        }

        public void AddTask(BackupTask task)
        {
            _tasks.Add(task);
            Save();
        }

        public void UpdateTask(BackupTask task)
        {
            // The task must already be cached under its TaskId; with no match FindIndex gives -1
            // and the indexer throws before anything is saved.
            _tasks[_tasks.FindIndex(x => x.TaskId == task.TaskId)] = task;
            Save();
        }

        public void DeleteTask(string taskId)
        {
            // Removes every task with that id; when none matches, the unchanged list is still
            // written back.
            _tasks.RemoveAll(x => x.TaskId == taskId);
            Save();
        }

        private void Save()
        {
            // Creates the root folder first, since File.WriteAllText fails when the folder is
            // missing; an existing folder is left as it is.
            FileHelper.CreateDirectory(BackupConst.BackupRootPath);
            FileHelper.WriteAllText(_configPath, JsonSerializer.Serialize(_tasks));
        }
    }
}
