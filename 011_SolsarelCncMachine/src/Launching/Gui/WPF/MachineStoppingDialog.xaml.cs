/*
 * Shows a dialog while a background task asks the command service to shut down, then waits for the
 * launchers to stop. Launchers still running after a grace period are terminated. The dialog
 * closes itself on the UI thread when they stop or the wait times out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Bellefen.Core;
using Bellefen.Service;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF
{
    /// <summary>
    /// Interaction logic for MachineStoppingDialog.xaml
    /// </summary>
    public partial class MachineStoppingDialog : Window
    {
        private readonly ILauncherService launcherService_;
        private readonly ICommandService commandService_;
        
        public MachineStoppingDialog(ILauncherService launcherService, ICommandService commandService)
        {
            launcherService_ = launcherService;
            commandService_ = commandService;
            
            InitializeComponent();

            // Runs the shutdown on a thread-pool task, so the waits below do not block the
            // dialog's UI thread.
            Task.Factory.StartNew(ShutdownLaunchers);
        }

        private void ShutdownLaunchers()
        {
            // The command service may be absent or not ready, and then no shutdown request is
            // sent.
            if ((commandService_ != null) && commandService_.Ready)
            {
                commandService_.SendShutdown();
            }
            
            if (launcherService_.Launchers != null)
            {
                // Wait for the launchers to shutdown.
                bool anyRunning = true;
                int loopCount = 0;
                while (anyRunning)
                {
                    anyRunning = false;

                    // A launcher service that is not ready ends the wait at once.
                    if (!launcherService_.Ready)
                    {
                        break;
                    }

                    foreach (Launcher launcher in launcherService_.Launchers.Items)
                    {
                        anyRunning |= launcher.Running;

                        // Starting at the 32nd pass, when loopCount is 31 after about 15.5 s of
                        // sleeping, each launcher still running is terminated on every pass.
                        if ((loopCount > 30) && launcher.Running)
                        {
                            launcherService_.TerminateLauncher(launcher);
                        }
                    }

                    Thread.Sleep(500);

                    // Caps the wait at 121 passes, about 60.5 s, even if launchers keep running.
                    if (++loopCount > 120)
                    {
                        break;
                    }
                }
            }
            
            // Close must run on the UI thread, so it is queued on the application dispatcher from
            // this background task.
            Application.Current.Dispatcher.BeginInvoke(new Action(this.Close));
        }
    }
}
