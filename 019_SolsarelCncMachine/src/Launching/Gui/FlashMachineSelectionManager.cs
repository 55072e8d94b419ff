/*
 * Lets the user pick a flash machine configuration in a modal dialog and hands the choice back on
 * the command object. Execute scans the search directories for machine config files through the
 * factory and builds a FlashMachineConfigVm over them. It preloads that view model from the
 * command's existing config, if there is one, and then shows it in an OK dialog. The caller reads
 * the outcome from command.NewConfig after Execute returns.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class FlashMachineSelectionManager : ICommandHandler<MachineFlashEditCommand>
    {
        private readonly EditingVmCommonServices services_;
        private readonly IDialogService dialogService_;
        private readonly IEnumerable<string> searchPaths_;
        private readonly MachineMainConfigFactory factory_;

        /// <summary>
        /// Both members are constants, so the command is always available and the observable emits
        /// a single true.
        /// </summary>
        public IObservable<bool> EnabledObs => Observable.Return(true);
        public bool Enabled => true;

        public FlashMachineSelectionManager(
            EditingVmCommonServices services,
            IDialogService dialogService,
            IEnumerable<string> searchPaths,
            MachineMainConfigFactory factory)
        {
            this.services_ = services ?? throw new ArgumentNullException(nameof(services));
            this.dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.searchPaths_ = searchPaths ?? throw new ArgumentNullException(nameof(searchPaths));
            this.factory_ = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public void Execute(MachineFlashEditCommand command)
        {
            // The directories are rescanned on every Execute, so config files added or removed
            // between runs show up the next time the dialog opens.
            var availableConfigs = ParseAvailableConfigs(searchPaths_, factory_);
            var vm = new FlashMachineConfigVm(services_, availableConfigs, factory_);

            // Without an existing config the view model keeps whatever starting values its
            // constructor gave it.
            if (command?.ExistingConfig != null)
            {
                vm.AssignValues(command.ExistingConfig);
            }

            var result = dialogService_.ShowMessageDialog(new DialogDescriptorOkVmBox(
                "Flash Machine Selection",
                vm,
                true));

            // On Ok, NewConfig is rebuilt field by field from the view model's result. Any other
            // dialog result sets NewConfig to null, which is how the caller tells a cancel from a
            // confirmed choice.
            if (result.Result == DialogResult.Ok)
            {
                var settings = vm.Result;
                command.NewConfig = new FlashMachineConfig(
                    settings.Uuid,
                    settings.MachineType,
                    settings.MachineSerial,
                    settings.ControlSerial,
                    settings.Options);
            }
            else
            {
                command.NewConfig = null;
            }
        }

        /// <summary>
        /// Keeps, in input order, each description that is non-empty and does not contain "Base
        /// Configuration". The Count() call enumerates configs one extra time just to size the
        /// list.
        /// </summary>
        private static IEnumerable<string> GetDescriptions(IEnumerable<FileSerializableImmutable<MachineMainConfig>> configs)
        {
            var configList = new List<string>(configs.Count());

            foreach (var config in configs)
            {
                if (!string.IsNullOrEmpty(config.Immutable.Description.Value) &&
                    !config.Immutable.Description.Value.Contains("Base Configuration"))
                {
                    configList.Add(config.Immutable.Description.Value ?? "");
                }
            }

            return configList;
        }

        /// <summary>
        /// Directories that do not exist are skipped. In each existing one, only top-level files
        /// are considered, because EnumerateFiles is called without a recursive option. A file is
        /// kept when its lowercased extension is in the factory's list, for example "M1.XML" gives
        /// ".xml".
        /// </summary>
        private static IEnumerable<FileSerializableImmutable<MachineMainConfig>> ParseAvailableConfigs(
            IEnumerable<string> searchPaths,
            MachineMainConfigFactory factory)
        {
            var configList = new List<FileSerializableImmutable<MachineMainConfig>>();

            foreach (var searchPath in searchPaths)
            {
                if (!Directory.Exists(searchPath))
                {
                    continue;
                }

                var files = Directory.EnumerateFiles(searchPath).Where(
                    x => factory.FileExtensionDescriptor.Extensions.Contains(Path.GetExtension(x.ToLowerInvariant())));

                foreach (var file in files)
                {
                    // A file that Create throws on is dropped and the scan goes on, so one
                    // unreadable file does not cost the other entries.
                    try
                    {
                        var config = factory.Create(file);
                        // Configs with no description, or whose description marks them as a base
                        // configuration, are never offered for selection.
                        if (!string.IsNullOrEmpty(config.Immutable.Description.Value) &&
                            !config.Immutable.Description.Value.Contains("Base Configuration"))
                        {
                            configList.Add(config);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return configList;
        }
    }
}
