/*
 * Builds the attachment settings page. On activation it turns the controller's attachment cache
 * into a sorted list of AttachmentConfigVm editors shown in the user's length and time units. Each
 * change to that list rebuilds the choices for the default measurement attachment and reloads the
 * current default from the controller, and any non-empty choice the user picks is written back to
 * the controller. All subscriptions last only while the view is active.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using Solsarel.Cnc;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Attachments.Gui;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
    public class AttachmentSettingsVm : VmBase, ISettingsVm
    {
        private EditingVmCommonServices services_;
        private readonly AttachmentController attachmentController_;
        private readonly ICommandHandler<MachineAttachmentSettingCommand> attachmentSettingHandler_;
        private readonly IObservableCache<AttachmentParams, int> machineAttachments_;

        ReadOnlyObservableCollection<AttachmentConfigVm> attachmentVms_;
        /// <summary>
        /// Backing store for AvailableMeasuringAttachments; only the change subscription below
        /// changes it, and consumers see it through the read-only wrapper.
        /// </summary>
        ObservableCollection<String> availableMeasuringAttachments_ = new ObservableCollection<string>();

        public ReadOnlyObservableCollection<AttachmentConfigVm> AttachmentVms => attachmentVms_;

        public TitledValueVm<String> DefaultMeasuringAttachmentNameVm { get; }

        public ReadOnlyObservableCollection<string> AvailableMeasuringAttachments { get; }

        public String DefaultsTitle => Translator.Translate("Defaults");

        public AttachmentSettingsVm(EditingVmCommonServices services,
                                    ICommandHandler<MachineAttachmentSettingCommand> attachmentSettingHandler,
                                    AttachmentController attachmentController) : base(services.SchedulerProvider, services.Translator)
        {
            services_ = services ?? throw new ArgumentNullException(nameof(services));
            attachmentSettingHandler_ = attachmentSettingHandler ?? throw new ArgumentNullException(nameof(attachmentSettingHandler));
            attachmentController_ = attachmentController ?? throw new ArgumentNullException(nameof(attachmentController));
            // A null Attachments cache is reported under the attachmentController parameter name.
            machineAttachments_ = attachmentController_.Attachments ?? throw new ArgumentNullException(nameof(attachmentController));

            Title = Translator.Translate("Attachments");
            DefaultMeasuringAttachmentNameVm = new TitledValueVm<string> { Title = Translator.Translate("Default Work Measurement Attachment") };

            AvailableMeasuringAttachments = new ReadOnlyObservableCollection<string>(availableMeasuringAttachments_);

            this.WhenActivated(disposables =>
            {
                // The pipeline keeps only attachments whose index has a config in the controller
                // (tested before ObserveOn, on the cache's thread), switches to the dispatcher,
                // wraps each in an editor, disposes editors whose attachment is removed, sorts by
                // the editor's index input ascending and binds the result into attachmentVms_.
                machineAttachments_
                    .Connect()
                    .Filter(conf => attachmentController_.GetConfig(conf.Index.Value) != null)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Transform(conf =>
                    {
                        var newPositionLimitsVm = new AttachmentConfigVm(services_, attachmentSettingHandler_, attachmentController_);
                        // The editor is given the attachment converted into the user's length and
                        // time units as they are at the moment it is transformed.
                        newPositionLimitsVm.AssignModel(conf.GetInNewUnits(services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Length),
                                                                           services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Time)));
                        return newPositionLimitsVm;
                    })
                    .DisposeMany()
                    .Sort(SortExpressionComparer<AttachmentConfigVm>.Ascending(x => x.IndexVm.UserInput.Value))
                    .Bind(out attachmentVms_)
                    .Subscribe(changes =>
                        {
                            // Having to update these according to changes to attachmentVMs is a tad messy.
                            availableMeasuringAttachments_.Clear();
                            // The torch is offered first even with no attachments; empty and
                            // repeated descriptions are skipped, so descriptions "Laser", "",
                            // "Laser" give Plasma Torch, Laser.
                            availableMeasuringAttachments_.Add("Plasma Torch");
                            foreach (AttachmentConfigVm attachment in attachmentVms_)
                            {
                                String desc = attachment.DescriptionVm.Value;
                                if (!String.IsNullOrEmpty(desc) && !availableMeasuringAttachments_.Contains(desc))
                                {
                                    availableMeasuringAttachments_.Add(desc);
                                }
                            }
                            // Reloads the stored default after each rebuild; if this changes the
                            // value, the subscription below writes the same name back to the
                            // controller.
                            DefaultMeasuringAttachmentNameVm.Value = attachmentController_.DefaultAttachmentName;
                        })
                    .DisposeWith(disposables);
                this.WhenAnyValue(x => x.DefaultMeasuringAttachmentNameVm.Value).ObserveOn(SchedulerProvider.Dispatcher).Subscribe((String name) =>
                {
                    // Null or empty names are ignored, so this subscription never clears the
                    // controller's default.
                    if (String.IsNullOrEmpty(name))
                    {
                        return;
                    }
                    attachmentController_.DefaultAttachmentName = name;
                }).DisposeWith(disposables);
            });
        }
    }
}
