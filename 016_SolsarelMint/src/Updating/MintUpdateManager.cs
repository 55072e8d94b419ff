/*
 * Wraps Velopack's UpdateManager and exposes install state, current and available versions, the
 * time of the last check and any update staged for restart as ReactiveUI properties that views can
 * watch. No UpdateManager is kept; each operation creates its own against the same remote URL, and
 * the constructor reads the installed state at once. The flow is check, then download, then apply
 * and restart, and DownloadAvailableUpdateAsync chains the first two. The public methods catch
 * exceptions from this work and report failure as null or false instead of throwing. Check,
 * download and apply return early when the app is not installed.
 */
using ReactiveUI;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Velopack;
using Velopack.Locators;

namespace Solsarel.Mint.Updating
{
    public class MintUpdateManager : ReactiveObject
    {
        /// <summary>
        /// Null or blank when nothing is staged; HasPendingRestartUpdate is derived from it.
        /// </summary>
        private string pendingRestartVersion_;
        private string currentVersion_;
        private bool isInstalled_;
        private string availableUpdateVersion_;
        private DateTime lastChecked_;

        public string PendingRestartVersion
        {
            get => pendingRestartVersion_;
            private set => this.RaiseAndSetIfChanged(ref pendingRestartVersion_, value);
        }

        /// <summary>
        /// This property is computed, so every path that changes PendingRestartVersion raises its
        /// change notification by hand.
        /// </summary>
        public bool HasPendingRestartUpdate
        {
            get => !string.IsNullOrWhiteSpace(PendingRestartVersion);
        }

        public string CurrentVersion
        {
            get => currentVersion_;
            private set => this.RaiseAndSetIfChanged(ref currentVersion_, value);
        }

        public bool IsInstalled
        {
            get => isInstalled_;
            private set => this.RaiseAndSetIfChanged(ref isInstalled_, value);
        }

        public string AvailableUpdateVersion
        {
            get => availableUpdateVersion_;
            private set => this.RaiseAndSetIfChanged(ref availableUpdateVersion_, value);
        }

        public DateTime LastChecked
        {
            get => lastChecked_;
            private set => this.RaiseAndSetIfChanged(ref lastChecked_, value);
        }

        /// <summary>
        /// Fills in CurrentVersion, IsInstalled and the related values before anyone reads them;
        /// LastChecked stays default(DateTime) until a check succeeds.
        /// </summary>
        public MintUpdateManager()
        {
            RefreshInstalledState();
        }

        public async Task<UpdateInfo> CheckForUpdateAsync(CancellationToken cancellationToken = default)
        {
            if (!IsInstalled)
            {
                return null;
            }

            try
            {
                UpdateManager updateManager = CreateUpdateManager();
                UpdateInfo updateInfo = await updateManager.CheckForUpdatesAsync().ConfigureAwait(continueOnCapturedContext: false);
                // When the check yields no target release because updateInfo or one of its parts
                // is null, the available version falls back to CurrentVersion, which AboutVm shows
                // as up to date.
                AvailableUpdateVersion = updateInfo?.TargetFullRelease?.Version?.ToString() ?? CurrentVersion;
                LastChecked = DateTime.Now;
                RefreshPendingRestartState(updateManager);
                // Cancellation is checked only after the properties have been updated, and the
                // catch below swallows the exception, so a cancelled check still records its
                // result and returns null.
                cancellationToken.ThrowIfCancellationRequested();
                return updateInfo;
            }
            catch
            {
                return null;
            }
        }

        public async Task<bool> DownloadUpdateAsync(UpdateInfo updateInfo, Action<int> progress = null, CancellationToken cancellationToken = default)
        {
            // Needs an installed app and a target release; otherwise nothing is downloaded and the
            // result is false.
            if (!IsInstalled || updateInfo?.TargetFullRelease == null)
            {
                return false;
            }

            try
            {
                await CreateUpdateManager().DownloadUpdatesAsync(updateInfo, progress, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                // After a successful download the staged version becomes both the pending and the
                // available version, and HasPendingRestartUpdate is raised explicitly because it
                // is computed.
                PendingRestartVersion = updateInfo.TargetFullRelease.Version.ToString();
                AvailableUpdateVersion = PendingRestartVersion;
                LastChecked = DateTime.Now;
                this.RaisePropertyChanged(nameof(HasPendingRestartUpdate));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the check is skipped, finds no target release or fails, and otherwise
        /// returns the result of the download.
        /// </summary>
        public async Task<bool> DownloadAvailableUpdateAsync(Action<int> progress = null, CancellationToken cancellationToken = default)
        {
            try
            {
                UpdateInfo updateInfo = await CheckForUpdateAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (updateInfo?.TargetFullRelease == null)
                {
                    return false;
                }

                return await DownloadUpdateAsync(updateInfo, progress, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true once Velopack has been told to apply the staged update after this process
        /// exits and then restart; this method does not exit the process itself.
        /// </summary>
        public bool ApplyPendingUpdateAndRestart()
        {
            if (!IsInstalled)
            {
                return false;
            }

            try
            {
                UpdateManager updateManager = CreateUpdateManager();
                // Reads the staged package from Velopack rather than from PendingRestartVersion.
                VelopackAsset pendingUpdate = updateManager.UpdatePendingRestart;
                if (pendingUpdate == null)
                {
                    return false;
                }

                updateManager.WaitExitThenApplyUpdates(pendingUpdate, silent: false, restart: true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void RefreshInstalledState()
        {
            try
            {
                UpdateManager updateManager = CreateUpdateManager();
                IsInstalled = updateManager.IsInstalled;
                // A null version becomes the text Debug, which is also copied to
                // AvailableUpdateVersion, so the About page shows it as up to date.
                CurrentVersion = updateManager.CurrentVersion?.ToString() ?? "Debug";
                AvailableUpdateVersion = CurrentVersion;
                RefreshPendingRestartState(updateManager);
            }
            catch
            {
                // Any failure leaves a not-installed state, so check, download and apply all
                // return early afterwards.
                IsInstalled = false;
                CurrentVersion = "Debug";
                AvailableUpdateVersion = CurrentVersion;
                PendingRestartVersion = null;
            }

            this.RaisePropertyChanged(nameof(HasPendingRestartUpdate));
        }

        private UpdateManager CreateUpdateManager()
        {
            // No instance is cached; each call builds a new one against
            // MintStrings.UpdateRemoteUrl.
            return new UpdateManager(MintStrings.UpdateRemoteUrl);
        }

        private void RefreshPendingRestartState(UpdateManager updateManager)
        {
            // Null when Velopack reports nothing staged; both the refresh and the check call this,
            // so both pick up a package that was staged earlier.
            PendingRestartVersion = updateManager.UpdatePendingRestart?.Version?.ToString();
            this.RaisePropertyChanged(nameof(HasPendingRestartUpdate));
        }
    }
}
