/*
 * Prepares the remote control's flash memory over SSH through the injected ControlSshCommand
 * handler. Execute returns at once and runs a background sequence: it sets the remote clock to the
 * local UTC time, looks for a marker file, and if the marker is absent, erases the flash and
 * creates the marker. FlashConfigured is raised from that background thread, so observers must
 * marshal to the UI thread themselves.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using ControlUpdateTool.Control;
using Solsarel.Core.Command;
using ReactiveUI;

namespace ControlUpdateTool.Flash
{
    public class RemoteFlashHandler : ReactiveObject, ICommandHandler<PrepareFlashCommand>
    {
        private const string FLASH_EXISTS_FILEPATH = "/tmp/mconfig.json";

        private readonly ICommandHandler<ControlSshCommand> remoteHandler_;
        private bool flashConfigured_;

        /// <summary>
        /// Enabled state is passed straight through from the SSH handler, so flash preparation is
        /// available exactly when remote commands are.
        /// </summary>
        public IObservable<bool> EnabledObs => remoteHandler_.EnabledObs;
        public bool Enabled => remoteHandler_.Enabled;

        public bool FlashConfigured
        {
            get => flashConfigured_;
            private set => this.RaiseAndSetIfChanged(ref flashConfigured_, value);
        }

        public RemoteFlashHandler(ICommandHandler<ControlSshCommand> remoteHandler)
        {
            remoteHandler_ = remoteHandler ?? throw new ArgumentNullException(nameof(remoteHandler));
        }
        public void Execute(PrepareFlashCommand command)
        {
            Task.Run(() =>
            {
                const string timeFormat = "yyyy-MM-dd HH:mm:ss";

                var dtString = DateTime.UtcNow.ToString(timeFormat, CultureInfo.InvariantCulture);

                var dtCommand = new ControlSshCommand("Setting remote clock", $"sudo timedatectl set-time '{dtString}'",
                    false, 0, false, true);
                remoteHandler_.Execute(dtCommand);

                // A failed clock set ends the sequence without touching the flash or
                // FlashConfigured.
                if (dtCommand.Success == false)
                {
                    return;
                }

                var existsCommand = new ControlSshCommand("Checking if flash is already configured",
                    $"ls -l {FLASH_EXISTS_FILEPATH}");
                remoteHandler_.Execute(existsCommand);

                // Any output line that names the marker path counts as already configured, and the
                // erase is skipped entirely.
                foreach (var line in existsCommand.Output)
                {
                    if (line.Contains(FLASH_EXISTS_FILEPATH))
                    {
                        FlashConfigured = true;
                        return;
                    }
                }

                // Erasing happens only when no marker was seen. A failed erase returns early and
                // leaves FlashConfigured unchanged.
                var eraseFlashCommand =
                    new ControlSshCommand("Preparing flash memory", "sudo flash_erase -j /dev/mtd0 0 0");
                remoteHandler_.Execute(eraseFlashCommand);

                if (eraseFlashCommand.Success == false)
                {
                    return;
                }

                if (eraseFlashCommand.Success)
                {
                    var markFlashCommand = new ControlSshCommand("Marking flash memory", $"touch {FLASH_EXISTS_FILEPATH}");
                    remoteHandler_.Execute(markFlashCommand);

                    FlashConfigured = true;
                }
            });
        }
    }
}
