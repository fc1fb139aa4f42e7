/*
 * Tests the update client against a local HTTPS server that one shared fixture starts for the
 * whole class. The tests cover version checks, package download with progress, the update-type
 * rules, the updater command-line arguments and the update dialog's view model. The fixture runs
 * first: it binds the server, sets the proxy variable and trusts the server's certificate, so
 * requests for the package host are answered locally. Disposing the fixture stops the server and
 * removes the certificate again.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using LayUI.Wpf.Global;
using Microsoft.AspNetCore.Builder;
using RalteRix.AppUpdateModule.Entities;
using RalteRix.AppUpdateModule.Services;
using RalteRix.AppUpdateModule.ViewModels;
using RalteRix.Shared.Extensions;
using Xunit;

namespace GARTELIX.Tests
{
    /// <summary>
    /// Starts the stand-in update server on a free port, trusts its certificate and points https_proxy at it
    /// before the first request; plain http reaches no server.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        /// <summary>
        /// Root folder the server serves files from; the download test compares its saved file with
        /// the copy under UpdatePackages here.
        /// </summary>
        public string DataFolder { get; } = Path.Combine(AppContext.BaseDirectory, "data");

        private readonly WebApplication _server;
        /// <summary>
        /// A separate certificate object built from the server certificate's raw bytes; the same
        /// instance is added to the root store and later removed from it.
        /// </summary>
        private readonly X509Certificate2 _trusted = X509CertificateLoader.LoadCertificate(UpdateServer.Certificate.RawData);

        public UpdateServerFixture()
        {
            // Binding to port 0 lets the OS pick a free port, which is read back and released so
            // the server can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = UpdateServer.Start(port, DataFolder);
            // HTTPS requests for the package host then travel through the local server instead of
            // the network.
            Environment.SetEnvironmentVariable("https_proxy", $"http://127.0.0.1:{port}");
            // Adding the certificate to the current user's root store lets the TLS handshake with
            // the local server pass validation.
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(_trusted);
        }

        public void Dispose()
        {
            // Stops the server synchronously because Dispose cannot await.
            _server.StopAsync().Wait();
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // Removes the certificate added in the constructor so it does not stay trusted after
            // the run.
            store.Remove(_trusted);
        }
    }

    public class AppUpdateTests : IClassFixture<UpdateServerFixture>
    {
        /// <summary>
        /// Package address the server reports for the known app; the download test also fetches it.
        /// </summary>
        private const string PackageUrl = "https://down.updates.example/UpdatePackages/GARTELIX_2.0.0.zip";
        private readonly UpdateServerFixture _server;

        public AppUpdateTests(UpdateServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task CheckForUpdates_KnownAppGetsVersionInfo_UnknownGetsNull()
        {
            // 1.0.0 is below the served 2.0.0, so the known app gets version info.
            var info = await new AppUpdateService("GARTELIX").CheckForUpdatesAsync(new Version(1, 0, 0));

            Assert.Equal("2.0.0", info.LatestVersion);
            Assert.Equal(PackageUrl, info.UpdatePackageUrl);
            // An app id the server has no entry for yields null rather than an exception.
            Assert.Null(await new AppUpdateService("NoSuchApp").CheckForUpdatesAsync(new Version(1, 0, 0)));
        }

        [Fact]
        public async Task DownloadUpdatePackage_SavesWholeFile_LastProgressIs100()
        {
            // The GUID folder does not exist yet, so the download has to create it before writing
            // the file.
            string savePath = Path.Combine(Path.GetTempPath(), "GARTELIX.Tests", Guid.NewGuid().ToString("N"), "package.zip");
            double lastProgress = 0;

            // The callback receives bytes read, the total and a percentage; only the last
            // percentage is kept.
            await new AppUpdateService("GARTELIX").DownloadUpdatePackage(PackageUrl, savePath, (read, total, percent) => lastProgress = percent);

            // A byte-for-byte comparison with the served file proves the whole package arrived.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.DataFolder, "UpdatePackages", "GARTELIX_2.0.0.zip")), File.ReadAllBytes(savePath));
            Assert.Equal(100, lastProgress);
            File.Delete(savePath);
        }

        [Fact]
        public void GetUpdateType_ComparesWithEntryAssemblyVersion()
        {
            Version local = Assembly.GetEntryAssembly().GetName().Version;
            string newer = new Version(local.Major + 1, 0, 0).ToString();

            // Same version as local: no update.
            Assert.Equal(UpdateType.None, new AppVersionInfo { LatestVersion = local.ToString() }.GetUpdateType());
            // The force flag alone does not force: the minimum equals the local version, so local
            // is not below it and the update stays optional.
            Assert.Equal(UpdateType.Optional, new AppVersionInfo { LatestVersion = newer, IsForceUpdate = true, ForceUpdateMinVersion = local.ToString() }.GetUpdateType());
            // Raising the minimum above the local version turns the same update into a forced one.
            Assert.Equal(UpdateType.Forced, new AppVersionInfo { LatestVersion = newer, IsForceUpdate = true, ForceUpdateMinVersion = newer }.GetUpdateType());
        }

        [Fact]
        public void UpdaterParam_ToCommandLineArgs_QuotesValues_LeavesOutEmpty()
        {
            // The path holds a space to check quoting, and PackageMd5 is empty to check that it is
            // dropped.
            var param = new UpdaterParam { AppId = "GARTELIX", UpdatePackagePath = @"C:\Temp dir\p.zip", IsForceUpdate = true, PackageMd5 = "" };

            // Each set property becomes --Name "value", with the bool written as "True"; the empty
            // hash produces no pair at all.
            Assert.Equal("--AppId \"GARTELIX\" --UpdatePackagePath \"C:\\Temp dir\\p.zip\" --IsForceUpdate \"True\"", param.ToCommandLineArgs(true));
        }

        [Fact]
        public void AppUpdateDialog_ShowsServerAnswer_FailsForUnknownApp()
        {
            // The entry assembly under the test runner is the test host, newer than the served 2.0.0.
            var viewModel = OpenDialog("GARTELIX");
            // The dialog shows its up-to-date title and button text at step 0.
            Assert.Equal("已是最新版本", viewModel.UpdateTitle);
            Assert.Equal("2.0.0", viewModel.LatestVersion);
            Assert.Equal(0, viewModel.UiStep);
            Assert.Equal("我知道了", viewModel.NoButtonText);

            viewModel = OpenDialog("NoSuchApp");
            // For the unknown app the check fails, so the dialog shows its failure title at step
            // 4.
            Assert.Equal("检查版本更新失败", viewModel.UpdateTitle);
            Assert.Equal(4, viewModel.UiStep);
        }

        private static AppUpdateViewModel OpenDialog(string appId)
        {
            // Each call builds a fresh service and view model for the given app id.
            var viewModel = new AppUpdateViewModel(new AppUpdateService(appId));
            // Opening the dialog starts the version check without waiting for it to finish.
            viewModel.OnDialogOpened(new LayDialogParameter());
            // The check ends on a pool thread; NoButtonText is the last value it sets.
            Assert.True(SpinWait.SpinUntil(() => viewModel.NoButtonText != null, TimeSpan.FromSeconds(30)));
            return viewModel;
        }
    }
}
