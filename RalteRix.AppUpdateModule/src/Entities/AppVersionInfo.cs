/*
 * Carries the server's version data and classifies it against the running entry assembly's version
 * as no update, an optional one or a forced one.
 */
using System;
using System.Reflection;

namespace RalteRix.AppUpdateModule.Entities
{
    public class AppVersionInfo
    {
        public string Id { get; set; }
       

        public string LatestVersion { get; set; } = string.Empty;
        public string UpdatePackageUrl { get; set; } = string.Empty;
        public string UpdateLog { get; set; } = string.Empty;
        public bool IsForceUpdate { get; set; } 
        public string ForceUpdateMinVersion { get; set; } = string.Empty;

        public UpdateType GetUpdateType()
        {
            Version localVersion= Assembly.GetEntryAssembly().GetName().Version;
            if (this.IsForceUpdate&& localVersion < Version.Parse(this.ForceUpdateMinVersion))
            {
                return UpdateType.Forced;
            }
            else if (localVersion<Version.Parse(this.LatestVersion))
            {
                return UpdateType.Optional; // 可选更新
            }
            else
            {
                return UpdateType.None; // 不需要更新
            }
        }
    }
    public enum UpdateType
    {
        None,
        Optional,
        Forced
    }
}
