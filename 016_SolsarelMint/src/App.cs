/*
 * Starts the WPF desktop application from a custom entry point. Main configures diagnostic logging
 * and applies an update-feed override from the command line. It then runs the Velopack startup
 * hook with automatic update apply turned off, sets the shell application identity, and runs the
 * App. Any exception escaping startup or the message loop is logged as fatal and rethrown, and
 * logging is shut down in every case. OnStartup unlocks the licence, starts a Bootstrapper with
 * the startup arguments, and then shows the main window or shuts down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velopack;
using System.Windows;
using MahApps.Metro.IconPacks;
using Solsarel.Mint.Diagnostics;
using Serilog;

namespace Solsarel.Mint {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Prefixes are matched case-insensitively, and only the first argument that starts with
        /// one is used. For example, `/UPDATE-FEED= "feed" ` yields ` "feed" ` after the prefix,
        /// then `"feed"` after Trim, then feed after Trim('"').
        /// </summary>
        private static readonly string[] updateFeedArgumentPrefixes_ = new[] {
            "--update-feed=",
            "/update-feed=",
            "update-feed=",
            "--updatefeed=",
            "/updatefeed=",
            "updatefeed="
        };
        private Bootstrapper bootstrapper_;
        private const string AppUserModelId = "mint";

        private static class NativeMethods {
            [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
            public static extern int SetCurrentProcessExplicitAppUserModelID([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string appId);
        }

        [STAThread]
        public static void Main(string[] args) {
            MintDiagnosticLogging.Configure();

            try {
                Log.Information("Mint starting");

                // The override is applied before Velopack runs, so it is already in place when the
                // update hook executes.
                ApplyUpdateFeedOverride(args);

                // https://docs.velopack.io/integrating/dotnet#implement-velopacklib
                VelopackApp.Build()
                    .SetAutoApplyOnStartup(false)
                    .Run();

                // Windows expects an explicit AppUserModelID to be set before the process shows
                // any UI, so this runs before the App is created.
                SetShellApplicationIdentity();

                var application = new App();
                application.InitializeComponent();
                application.Run();
            }
            catch (Exception ex) {
                Log.Fatal(ex, "Mint terminated unexpectedly");
                // Rethrowing keeps the crash visible after the fatal entry is written; the finally
                // block still shuts logging down.
                throw;
            }
            finally {
                MintDiagnosticLogging.Shutdown();
            }
        }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            Log.Information("Mint WPF startup");

            devDept.LicenseManager.Unlock(typeof(devDept.Velsadex.Workspace), "<velsadex-license-key>");

            bootstrapper_ = new Bootstrapper(e.Args);
            bootstrapper_.Start();

            // With the parsed debug options enabled, startup returns here, so no window is shown
            // and no shutdown is requested.
            if (BellefenShimDebugOptions.Parse(e.Args).Enabled)
                return;

            // If no main window exists once the bootstrapper has started, the application shuts
            // down instead of running with no window.
            if (Current.MainWindow != null) {
                Current.MainWindow.Show();
            } else {
                Shutdown();
            }
        }

        private static void ApplyUpdateFeedOverride(IEnumerable<string> args) {
            if (args == null)
                return;

            foreach (var arg in args) {
                if (string.IsNullOrWhiteSpace(arg))
                    continue;

                var prefix = updateFeedArgumentPrefixes_.FirstOrDefault(x => arg.StartsWith(x, StringComparison.OrdinalIgnoreCase));
                if (prefix == null)
                    continue;

                var value = arg.Substring(prefix.Length).Trim().Trim('"');
                if (!string.IsNullOrWhiteSpace(value))
                    MintStrings.SetUpdateRemoteUrlOverride(value);

                // The loop returns after the first matching argument even when its value is blank,
                // so later matching arguments are ignored and a blank value leaves the override
                // unset.
                return;
            }
        }

        private static void SetShellApplicationIdentity() {
            var hr = NativeMethods.SetCurrentProcessExplicitAppUserModelID(AppUserModelId);
            // A non-zero HRESULT means the call failed; this is only logged as a warning and
            // startup continues.
            if (hr != 0)
                Log.Warning("Unable to set AppUserModelID {AppUserModelId}. HRESULT: {HResult}", AppUserModelId, hr);
        }
    }
}
