/*
 * Runs ControlSshCommand steps over one reusable SSH connection and reports progress through the
 * Logger. Execute opens a connection on demand, setting the remote clock on each new one, then
 * runs the command and streams its output into both the log and the command object. It closes the
 * connection when a step asks for that or fails. Enabled works as a busy flag: it is false while a
 * step runs, and EnabledObs publishes it so callers can track availability.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Renci.SshNet;
using ReactiveUI;

namespace ControlUpdateTool {
    public class RemoteUpdateCommandHandler : ReactiveObject, ICommandHandler<ControlSshCommand>, IDisposable {
        // MEMBERS
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly IDisposable cleanup_;

        private readonly ConnectionInfo sshConnectionInfo_;
        private readonly Logger logger_;

        private SshClient client_;
        private bool enabled_;
        private bool disposed_;

        public RemoteUpdateCommandHandler(
            ISchedulerProvider schedulerProvider, ConnectionInfo sshConnectionInfo, Logger logger
        ) {
            schedulerProvider_ =
                schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));

            sshConnectionInfo_ = sshConnectionInfo ?? throw new ArgumentNullException(nameof(sshConnectionInfo));
            logger_ = logger ?? throw new ArgumentNullException(nameof(logger));

            // StartWith captures Enabled while it is still false. After Connect, the WhenAnyValue
            // subscription adds the true value set below, so the published value is true once the
            // constructor returns.
            var enabledChanges = this.WhenAnyValue(x => x.Enabled)
                .ObserveOn(schedulerProvider_.Immediate)
                .StartWith(Enabled)
                .Publish(Enabled);
            EnabledObs = enabledChanges;

            Enabled = true;

            var cleanup = new CompositeDisposable();
            cleanup.Add(enabledChanges.Connect());

            cleanup_ = cleanup;
        }

        public IObservable<bool> EnabledObs { get; }

        public bool Enabled {
            get { return enabled_; }
            private set { this.RaiseAndSetIfChanged(ref enabled_, value); }
        }

        public void Execute(ControlSshCommand command) {
            if (command == null) throw new ArgumentNullException(nameof(command));
            // A call made while another step is in progress returns at once, leaving the command's
            // results untouched.
            if (!Enabled) return;

            Enabled = false;
            string actionLoggerValue;
            actionLoggerValue = string.Empty;
            // Sleep steps only count down in the status text and never touch SSH. Integer division
            // shows whole seconds: SleepMs 2500 shows (2), (1), (0) over three one-second waits.
            // With SleepMs 0 the do-loop still runs once.
            if (command.Sleep) {
                int sleepTime = command.SleepMs;
                do {
                    logger_.AssignActionMessage(command.ActionMessage + string.Format(" ({0:F0})", sleepTime / 1000));
                    Thread.Sleep(1000);
                    sleepTime -= 1000;
                } while (sleepTime > 0);

                Enabled = true;
                return;
            }

            try {
                SshCommand cmd;

                // A new connection opens a START block in the log, then sets the remote clock to
                // the local time in UTC, formatted as yyyy-MM-dd HH:mm:ss.
                if (client_ == null || !client_.IsConnected) {
                    logger_.AddLogMessage("----- START -----");
                    client_ = new SshClient(sshConnectionInfo_);
                    client_.Connect();
                    client_.CreateCommand("sudo date -s '" + DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + "'").Execute();
                }

                logger_.AssignActionMessage(command.ActionMessage);
                cmd = client_.CreateCommand(command.Command);
                
                logger_.AddLogMessage("# " + command.Command);
                
                // For a command expected to drop the link, the handler waits one second before
                // EndExecute and then discards the client so the next step reconnects. An
                // exception on this path produces the disconnect status message rather than the
                // error message.
                if (command.CausesDisconnect) {
                    var asyncResult = cmd.BeginExecute();
                    Thread.Sleep(1000);
                    cmd.EndExecute(asyncResult);
                    client_.Disconnect();
                    client_ = null;
                }
                else {
                    var asyncResult = cmd.BeginExecute();
                    using (var reader = new StreamReader(cmd.OutputStream, Encoding.UTF8, true, 1024, true)) {
                        // The loop reads output while the command runs so that log lines show up
                        // live, then what is still buffered when it ends. Empty lines are dropped,
                        // both from the log and from command.Output.
                        do {
                            var outputLine = reader.ReadLine();
                            if (!string.IsNullOrEmpty(outputLine)) {
                                logger_.AddLogMessage(outputLine);
                                command.Output.Add(outputLine);
                            }
                        }
                        while ((!asyncResult.IsCompleted || !reader.EndOfStream) && client_.IsConnected);
                    }

                    {
                        // Response holds standard output when the exit status is 0 and standard
                        // error otherwise; both are also appended to the log when not empty.
                        command.Success = cmd.ExitStatus == 0;
                        cmd.EndExecute(asyncResult);
                        command.Response = command.Success ? cmd.Result : cmd.Error;
                        if (!string.IsNullOrEmpty(cmd.Result)) {
                            logger_.AddLogMessage(cmd.Result);
                        }

                        if (!string.IsNullOrEmpty(cmd.Error)) {
                            logger_.AddLogMessage(cmd.Error);
                        }
                    }
                }
            }
            catch (Exception ex) {
                if (!command.CausesDisconnect) {
                    actionLoggerValue = "An error ocurred during the operation.";
                }
                else {
                    actionLoggerValue = "Requested disconnect occurred...";
                }

                // A failure drops the client, so the next Execute opens a fresh connection and
                // sets the remote clock again.
                client_.Dispose();
                client_ = null;
                logger_.AddLogMessage(ex.Message);
                command.Success = false;
                logger_.AddLogMessage("----- END -----");
            }

            // On success actionLoggerValue is still empty, so the status text is cleared once a
            // step finishes.
            logger_.AssignActionMessage(actionLoggerValue);

            // If the client is already gone after a failure or an intended disconnect, nothing
            // more is closed here. Otherwise StayConnected set to false ends the session and
            // closes the log block.
            if (client_ != null) {
                if (!command.StayConnected) {
                    client_.Disconnect();
                    client_.Dispose();
                    client_ = null;
                    logger_.AddLogMessage("----- END -----");
                }
            }

            Enabled = true;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!disposed_) {
                if (disposing) {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
