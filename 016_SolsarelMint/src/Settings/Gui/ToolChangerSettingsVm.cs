/*
 * Connects the tool changer settings page to the tool changer controller. A single config editing
 * view model is created in the constructor and loaded from the controller's config on each
 * activation. Its model is written back to the controller whenever it changes while the page is
 * active.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;

using ReactiveUI;
using DynamicData;

using Solsarel.Core;
using Solsarel.Core.Reactive;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Machine.Tooling.Gui;
using Solsarel.Cnc.Interp.Gui;

namespace Solsarel.Mint.Settings.Gui {
    public class ToolChangerSettingsVm : VmBase, ISettingsVm {
        #region private 
        private readonly EditingVmCommonServices services_;
        private readonly ToolChangerController toolChangerController_;
        private readonly IPositionProvider positionProvider_;
        private readonly ICommandHandler<CreateNcFileCommand> fileHandler_;
        #endregion //private

        public ToolChangerConfigVm ToolChangerConfigVm { get; }

        public ToolChangerSettingsVm(EditingVmCommonServices services,
                                     ToolChangerController toolChangerController,
                                     IPositionProvider positionProvider,
                                     ICommandHandler<CreateNcFileCommand> fileHandler) : base(services.SchedulerProvider, services.Translator) {

            services_ = services ?? throw new ArgumentNullException(nameof(services));
            toolChangerController_ = toolChangerController ?? throw new ArgumentNullException(nameof(toolChangerController));
            positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));
            fileHandler_ = fileHandler ?? throw new ArgumentNullException(nameof(fileHandler));

            Title = Translator.Translate("Tool Changer");

            // Created once, so the same child view model and the view's binding to it survive
            // repeated activations.
            ToolChangerConfigVm = new ToolChangerConfigVm(services, positionProvider, fileHandler);

            this.WhenActivated((CompositeDisposable disposables) => {
                ToolChangerConfigVm.AssignModel(toolChangerController_.Config);

                // WhenAnyValue also emits the current Model on subscribing, so the controller can
                // receive a config at activation as well as after edits. The assignment runs on
                // the dispatcher.
                this.WhenAnyValue(x => x.ToolChangerConfigVm.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe((ToolChangerConfig model) => {
                        // A null model is skipped, so the controller never has its config replaced
                        // by null from here.
                        if (model != null) {
                            toolChangerController_.AssignConfig(model);
                        }
                    }).DisposeWith(disposables);
            }); //WhenActivated
        } //ctor

    }
}
