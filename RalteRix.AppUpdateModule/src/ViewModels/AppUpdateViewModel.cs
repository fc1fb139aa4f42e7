/*
 * Drives the update dialog as a small state machine keyed by UiStep: step 0 is up to date, 1
 * optional, 2 forced, 4 failure, 6 downloading and 8 ready to install. Opening the dialog checks
 * the server, and the result picks the step and the button captions. The Yes/No overrides then act
 * on the current step. Downloading runs on a worker thread: it fetches the updater executable if
 * it is absent, then the package. A finished package starts a five-second countdown to
 * StartUpdate, which launches the updater and shuts the application down.
 */
using GARTELIX.ConfigModule.ViewModels;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using RalteRix.AppUpdateModule.Entities;
using RalteRix.AppUpdateModule.Services;
using RalteRix.Shared.Entities;
using RalteRix.Shared.Extensions;
using RalteRix.WPF.Global;
using RalteRix.WPF.ViewModels;

namespace RalteRix.AppUpdateModule.ViewModels
{
    public class AppUpdateViewModel : LayDialogViewModelBase
    {
        private readonly AppUpdateService AppUpdateService;
        /// <summary>
        /// The updater executable is expected beside the entry assembly; Download fetches it to
        /// this path only when the file is missing, and StartUpdate launches it from here.
        /// </summary>
        string UpdatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "XQUpdater.exe");
        /// <summary>
        /// Set by the check and read later by Download and StartUpdate for the package URL and
        /// target version, so the check must have succeeded before either runs.
        /// </summary>
        AppVersionInfo UpdateInfo;

        /// <summary>
        /// Current dialog step; ExecuteYesCommand and ExecuteNoCommand switch on it, so any new
        /// step value needs cases in both.
        /// </summary>
        private int _UiStep;
        public int UiStep
        {
            get { return _UiStep; }
            set { SetProperty(ref _UiStep, value); }
        }

        private string _YesButtonText;
        public string YesButtonText
        {
            get { return _YesButtonText; }
            set { SetProperty(ref _YesButtonText, value); }
        }
        private string _NoButtonText;
        public string NoButtonText
        {
            get { return _NoButtonText; }
            set { SetProperty(ref _NoButtonText, value); }
        }

        

        private string _UpdateTitle = "正在检查更新...";
        public string UpdateTitle
        {
            get { return _UpdateTitle; }
            set { SetProperty(ref _UpdateTitle, value); }
        }

        private string _LocalVersion;
        public string LocalVersion
        {
            get { return _LocalVersion; }
            set { SetProperty(ref _LocalVersion, value); }
        }

        private string _LatestVersion = "-.-.-";
        public string LatestVersion
        {
            get { return _LatestVersion; }
            set { SetProperty(ref _LatestVersion, value); }
        }
        /// <summary>
        /// Built in Download from the temp folder and app id, then handed to the updater in
        /// StartUpdate.
        /// </summary>
        string UpdatePackagePath;

        private string _UpdateLog;
        public string UpdateLog
        {
            get { return _UpdateLog; }
            set { SetProperty(ref _UpdateLog, value); }
        }

        private bool _IsUpdating;
        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set { SetProperty(ref _IsUpdating, value); }
        }

        private string _DownloadTips= "正在准备升级...";
        public string DownloadTips
        {
            get { return _DownloadTips; }
            set
            {
                SetProperty(ref _DownloadTips, value);
            }
        }


        private long _BytesRead;
        public long BytesRead
        {
            get { return _BytesRead; }
            set { SetProperty(ref _BytesRead, value); }
        }
        private long _TotalBytes;
        public long TotalBytes
        {
            get { return _TotalBytes; }
            set { SetProperty(ref _TotalBytes, value); }
        }



        private double _Progress;
        public double Progress
        {
            get { return _Progress; }
            set { SetProperty(ref _Progress, value); }
        }

        public DelegateCommand CheckForUpdateCommand { get; set; }
        public DelegateCommand UpdateCommand { get; set; }
        public DelegateCommand CancelUpdateCommand { get; set; }

        public AppUpdateViewModel(AppUpdateService appUpdateService)
        {
            AppUpdateService = appUpdateService;
            CheckForUpdateCommand = new DelegateCommand(ExecuteCheckForUpdateCommand);
            UpdateCommand = new DelegateCommand(ExecuteUpdateCommand);
            CancelUpdateCommand = new DelegateCommand(ExecuteCancelUpdateCommand);
        }

        /// <summary>
        /// Every opening of the dialog runs the version check again.
        /// </summary>
        public override void OnDialogOpened(LayUI.Wpf.Global.ILayDialogParameter parameters)
        {
            base.OnDialogOpened(parameters);
            this.Title = "检查更新";

            CheckForUpdateCommand?.Execute();
        }


        /// <summary>
        /// Runs as async void, so every failure must be caught here. A null result from the service
        /// makes the UpdateInfo reads throw, which also ends in failure step 4.
        /// </summary>
        private async void ExecuteCheckForUpdateCommand()
        {
            try
            {
                IsUpdating = false;
                Version localVer = Assembly.GetEntryAssembly().GetName().Version;

                UpdateInfo = await AppUpdateService.CheckForUpdatesAsync(localVer);
                LocalVersion = localVer.ToString(3);
                LatestVersion = UpdateInfo.LatestVersion;
                // Turns literal backslash-r and backslash-n pairs in the server text into real
                // line breaks, so a log containing a backslash followed by n is split into two
                // lines.
                UpdateLog = UpdateInfo.UpdateLog.Replace("\\r", "\r").Replace("\\n", "\n");

                switch (UpdateInfo.GetUpdateType())
                {
                    case UpdateType.None:
                        UpdateTitle = "已是最新版本";
                        UpdateState(0, "", "我知道了");
                        break;

                    case UpdateType.Optional:
                        UpdateTitle = "有新版本可用，请更新";
                        UpdateState(1, "立即升级", "稍后再说");
                        break;

                    // In the forced step the No button shuts the whole application down in
                    // ExecuteNoCommand.
                    case UpdateType.Forced:
                        UpdateTitle = "当前版本过低，需要更新";
                        UpdateState(2, "立即升级", "退出程序");
                        break;
                }

            }
            catch (Exception)
            {
                UpdateTitle = "检查版本更新失败";

                UpdateState(4, "", "返回");
            }

        }

        /// <summary>
        /// Download is started without being awaited; its own catch reports failures through step
        /// 4.
        /// </summary>
        private async void ExecuteUpdateCommand()
        {
                Download();
        }


        private void ExecuteCancelUpdateCommand()
        {
            Close(false);
        }

        /// <summary>
        /// Every step change goes through here together with both captions, passing an empty string
        /// where a step has no caption for that button.
        /// </summary>
        private void UpdateState(int step, string yes, string no)
        {
            UiStep = step;
            YesButtonText = yes;
            NoButtonText = no;

        }

        /// <summary>
        /// Step 8 closes the dialog before launching. StartUpdate's IsStarting guard keeps this
        /// click and the countdown from both launching the updater.
        /// </summary>
        public override void ExecuteYesCommand()
        {
            switch (UiStep)
            {
                case 1:
                case 2:
                    ExecuteUpdateCommand();
                    break;
                case 3:
                    break;
                case 8:
                    Close(false);
                    StartUpdate();

                    break;
            }
        }
        /// <summary>
        /// Steps 0, 1 and 4 only close the dialog; step 2, the forced case, also shuts the
        /// application down; steps 3, 5 and 6 ignore the button.
        /// </summary>
        public override void ExecuteNoCommand()
        {
            switch (UiStep)
            {
                case 0:
                    Close(false);
                    break;
                case 1:
                    Close(false);
                    break;
                case 2:
                    Close(false);
                    Application.Current.Shutdown();
                    break;
                case 3:
                case 5:
                case 6:
                    break;
                case 4:
                    Close(false);
                    break;
            }
        }


        /// <summary>
        /// The whole download runs inside a thread-pool task, so property setters fire from that
        /// thread. An exception in either download ends in step 4 with a failure message.
        /// </summary>
        async Task Download()
        {
            await Task.Run(async () =>
            {
                try
                {
                    IsUpdating = true;
                    UpdateState(6, "","取消下载");
                    // An existing updater copy is reused as is; only a missing one is downloaded.
                    if (!File.Exists(UpdatePath))
                    {
                        Progress = 0;
                        DownloadTips = "准备下载更新器...";
                        await AppUpdateService.DownloadUpdatePackage("https://down.updates.example/UpdatePackages/Updater.exe", UpdatePath,
                        (bytesRead, totalBytes, progress) =>
                        {
                            BytesRead = bytesRead;
                            TotalBytes = totalBytes;
                            Progress = progress;
                            DownloadTips = $"正在下载更新器... ({bytesRead}/{totalBytes})";

                            if (bytesRead >= totalBytes || progress >= 100)
                            {
                                DownloadTips = $"更新器下载完成";

                            }

                            // Each progress report blocks the reporting thread for 10 ms before
                            // returning.
                            Task.Delay(10).Wait();
                        });
                    }
                    // Packages go under the temp folder, one subfolder per app id, named after the
                    // URL's last segment. For example, app id "App" and URL .../pkgs/v2.zip give
                    // Temp\RalteRix_Update\App\v2.zip.
                    UpdatePackagePath = Path.Combine(Path.GetTempPath(), "RalteRix_Update", AppUpdateService.AppId, Path.GetFileName(UpdateInfo.UpdatePackageUrl));

                    Progress = 0;
                    DownloadTips = "准备下载升级包...";

                    await AppUpdateService.DownloadUpdatePackage(UpdateInfo.UpdatePackageUrl, UpdatePackagePath, (bytesRead, totalBytes, progress) =>
                    {
                        BytesRead = bytesRead;
                        TotalBytes = totalBytes;
                        Progress = progress;
                        DownloadTips = $"正在下载升级包... ({bytesRead}/{totalBytes})";

                        // Completion is detected from either the byte counts or the percentage
                        // reaching the end, whichever the reporter delivers.
                        if (bytesRead >= totalBytes || progress >= 100)
                        {
                            DownloadTips = $"升级包下载完成";
                            UpdateState(8, "立即更新", "");

                            // Fire-and-forget countdown: the Yes caption counts from 5 down to 1,
                            // one second apart, then StartUpdate runs from a worker thread. If Yes
                            // was pressed first, the IsStarting guard makes this call return.
                            Task.Run(async () =>
                            {
                                for (int count = 5; count > 0; count--)
                                {
                                    UpdateState(8, $"立即更新 ({count})", "");
                                    await Task.Delay(1000);
                                }
                                StartUpdate();
                            });

                        }

                        Task.Delay(10).Wait();
                    });

                }
                catch (Exception)
                {

                    DownloadTips = UpdateTitle = "下载更新包失败";
                    UpdateState(4, "", "返回");
                }
            });
        }

        /// <summary>
        /// Set before the launch and not cleared, so a second call to StartUpdate from the same
        /// view model returns at once.
        /// </summary>
        public bool IsStarting { get; set; }

        private void StartUpdate()
        {
            if (IsStarting)
            {
                return;
            }
            IsStarting = true;
            try
            {
                // IsForceUpdate is set to true and the checksum left empty; the target version
                // comes from the server's latest version.
                var param = new UpdaterParam
                {
                    UpdatePackagePath = UpdatePackagePath,     // 升级包路径
                    MainAppDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),              // 目标目录
                    MainAppExe = Path.GetFileName(Assembly.GetEntryAssembly().Location),  // 启动文件名
                    IsForceUpdate = true,
                    TargetVersion = UpdateInfo.LatestVersion,
                    PackageMd5 = "",                       // 可选，MD5校验
                    AppId = AppUpdateService.AppId                       // 应用ID
                };

                // With UseShellExecute false, the updater is started directly as an executable,
                // taking the serialized parameters as its arguments.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {

                    FileName = UpdatePath,
                    Arguments = param.ToCommandLineArgs(true),
                    UseShellExecute = false,
                };
                Process.Start(startInfo);
                // StartUpdate can run on the countdown's worker thread, so closing the dialog and
                // shutting down are marshalled to the UI dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Close(false);
                    Application.Current.Shutdown();

                });
            }
            catch (Exception)
            {

                // A failed launch, such as a missing updater file, shows step 4 so that the No
                // button can close the dialog.
                DownloadTips = UpdateTitle = "更新失败";
                UpdateState(4, "", "返回");
            }
        }


        
    }
}
