#if INCLUDE_PLASMA && INCLUDE_UI

namespace Solsarel.Mint.Settings.Gui {
    using Solsarel.Core.Command;
    using Solsarel.Core.Files;
    using Solsarel.Core.Gui;
    using Solsarel.Core.Reactive;
    using Solsarel.Core.Translation;
    using Solsarel.Tech.Plasma;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reflection;
    using DynamicData;
    using ReactiveUI;

    public class PlasmaSettingsVm : VmBase, ISettingsVm {
        private readonly IObservableList<PlasmaTechRepository> registeredRepositories_;
        private readonly ICommandHandler<OpenFileCommand<PlasmaTechRepository>> openPlasmaHandler_;
        private readonly ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closePlasmaHandler_;
        private readonly string plasmaWorkingDirectory_;

        public ReactiveCommand<Unit, Unit> Register {
            get; private set;
        }

        public ReactiveCommand<Unit, Unit> UnRegister {
            get; private set;
        }

        private ReadOnlyObservableCollection<PlasmaTechRepository> registeredRepositoriesCol_;
        public ReadOnlyObservableCollection<PlasmaTechRepository> RegisteredRepositories { 
            get { return registeredRepositoriesCol_; } 
        }

        private PlasmaTechRepository selectedRepository_;
        public PlasmaTechRepository SelectedRepository { 
            get { return selectedRepository_; } 
            set { this.RaiseAndSetIfChanged(ref selectedRepository_, value); } 
        }

        public string RegisterRepositoryTitle {
            get { return Translator.Translate("Register New..."); }
        }
        public string RemoveRepositoryTitle {
            get { return Translator.Translate("Remove"); }
        }
        public string RegisteredRepositoriesTitle {
            get { return Translator.Translate("Registered Plasma Units"); }
        }

        public PlasmaSettingsVm(
                ISchedulerProvider schedulerProvider,
                ITranslationProvider translator,
                IObservableList<PlasmaTechRepository> registeredRepositories,
                ICommandHandler<OpenFileCommand<PlasmaTechRepository>> openPlasmaHandler,
                ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closePlasmaHandler,
                string plasmaWorkingDirectory)
                : base(schedulerProvider, translator) {
            registeredRepositories_ = registeredRepositories ?? throw new ArgumentNullException("registeredRepositories");
            openPlasmaHandler_ = openPlasmaHandler ?? throw new ArgumentNullException("openPlasmaHandler");
            closePlasmaHandler_ = closePlasmaHandler ?? throw new ArgumentNullException("closePlasmaHandler");
            this.plasmaWorkingDirectory_ = plasmaWorkingDirectory;

            Title = Translator.Translate("Plasma Units");

            this.WhenActivated(disposables => {
                // Register Command
                Register = ReactiveCommand.Create(() => {
                    openPlasmaHandler_.Execute(new OpenFileCommand<PlasmaTechRepository>(
                        String.Format("{0}/techdata", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)),
                        plasmaWorkingDirectory_
                    ));
                }).DisposeWith(disposables);

                // UnRegister Command
                UnRegister = ReactiveCommand.Create(() => {
                    closePlasmaHandler_.Execute(new CloseFileCommand<PlasmaTechRepository>(selectedRepository_));
                }, this.WhenAnyValue(x => x.SelectedRepository).Select(s => s != null)).DisposeWith(disposables);

                // Registered Repositories
                registeredRepositories_.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Bind(out registeredRepositoriesCol_)
                    .Subscribe()
                    .DisposeWith(disposables);
            });
        }
    }
}

#endif
