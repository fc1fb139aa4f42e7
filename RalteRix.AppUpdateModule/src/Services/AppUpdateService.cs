/*
 * Wraps the web API client for the update flow. It asks the server for version data by app id and
 * downloads files with progress reporting; the view model runs the check first and the downloads
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalteRix.AppUpdateModule.Entities;
using RalteRix.Shared.Entities;
using RalteRix.Shared.Net;

namespace RalteRix.AppUpdateModule.Services
{
    public class AppUpdateService:IDisposable
    {
        public string AppId { get;private set; } = "";

        public AppUpdateService(string appid)
        {
            this.AppId = appid;
        }

        WebApiClient webApiClient = new WebApiClient("https://api.updates.example/", 30);
        /// <summary>
        /// Posts the app id as JSON and returns the payload only when the response reports success.
        /// Any other answer, and any exception, yields null instead of throwing.
        /// </summary>
        public async Task<AppVersionInfo> CheckForUpdatesAsync(Version localVersion)
        {
            try
            {
                Dictionary<string,string> keyValuePairs = new Dictionary<string, string> { { "appid",this.AppId} };
                var response=await webApiClient.PostJsonAsync<ApiResponse<AppVersionInfo>>("/api/app/VersionCheck", keyValuePairs);


               if( response.IsSucc() )
                {
                    return response.Data;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Forwards to the client's file download; the callback receives bytes read, total bytes
        /// and a percentage.
        /// </summary>
        public async Task<string> DownloadUpdatePackage(string path,string savePath, Action<long, long, double> progressAction=null)
        {
            return await webApiClient.DownloadFileAsync(path, savePath, progressAction);  
             
        }

        public void Dispose()
        {
        }
    }
}
