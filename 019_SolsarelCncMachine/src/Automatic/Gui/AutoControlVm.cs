/*
 * Builds the automatic-mode toolbar as five items: Run, Step, Pause, Stop and Reload Main. Each
 * item wraps a ReactiveCommand that calls one method on the auto controller. Each command's
 * can-execute state comes from a controller observable that is moved onto the dispatcher
 * scheduler. The Run item is also kept in its own field. While the view model is active, a
 * subscription relabels that item as Resume, Run or one of the restart variants, based on the
 * controller's pause flag and run type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;
using Solsarel.Cnc.Interp;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Cnc.Gui.Infrastructure.Toolbar;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    [UsedImplicitly]
    public class AutoControlVm : VmBase
    {
        /// <summary>
        /// Single controller shared by every command and by the relabelling subscription; the
        /// constructor rejects null.
        /// </summary>
        private readonly IAutoController autoController_;

        public List<AutoControlToolbarItemVm> AutoControlItems { get; }

        /// <summary>
        /// Held apart from the list so the activation handler can change its icon, tooltip and
        /// title in place.
        /// </summary>
        private readonly AutoControlToolbarItemVm runVm_;

        public AutoControlVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IAutoController autoController)
            : base(schedulerProvider, translator)
        {
            this.autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
            Title = Translator.Translate("Automatic");

            // SendRun is always called with 0. RunEnabledObs is observed on the Dispatcher so the
            // command's CanExecute changes are raised on that scheduler rather than the
            // controller's thread.
            runVm_ = new AutoControlToolbarItemVm(ReactiveCommand.Create(() => autoController_.SendRun(0), autoController_.RunEnabledObs.ObserveOn(SchedulerProvider.Dispatcher)))
            {
                Title = Translator.Translate("Run"),
                IconKind = "Play",
                ToolTipDetail = Translator.Translate("Run program"),
            };

            // List order is Run, Step, Pause, Stop, Reload Main. Only the first entry is the same
            // object as runVm_, so only it is relabelled later.
            AutoControlItems = new List<AutoControlToolbarItemVm>
            {
                runVm_,
                new AutoControlToolbarItemVm(ReactiveCommand.Create(() => autoController_.SendStep(), autoController_.StepEnabled.ObserveOn(SchedulerProvider.Dispatcher)))
                {
                    Title = Translator.Translate("Step"),
                    IconKind = "StepForward",
                    ToolTipDetail = Translator.Translate("Step program"),
                },
                new AutoControlToolbarItemVm(ReactiveCommand.Create(() => autoController_.SendPause(), autoController_.PauseEnabled.ObserveOn(SchedulerProvider.Dispatcher)))
                {
                    Title = Translator.Translate("Pause"),
                    IconKind = "Pause",
                    ToolTipDetail = Translator.Translate("Pause running action"),
                },
                new AutoControlToolbarItemVm(ReactiveCommand.Create(() => autoController_.SendStop(), autoController_.StopEnabledObs.ObserveOn(SchedulerProvider.Dispatcher)))
                {
                    Title = Translator.Translate("Stop"),
                    IconKind = "Stop",
                    ToolTipDetail = Translator.Translate("Stop running action"),
                },
                new AutoControlToolbarItemVm(ReactiveCommand.Create(() => autoController_.RevertControlToMain(), autoController_.RevertControlEnabled.ObserveOn(SchedulerProvider.Dispatcher)))
                {
                    Title = Translator.Translate("Reload Main"),
                    IconKind = "ContentDuplicate",
                    ToolTipDetail = Translator.Translate("Switch back to the main program"),
                },
            };

            // The subscription exists only between activation and deactivation. DisposeWith ends
            // it on deactivation, so the labels stop following the controller while the view is
            // inactive.
            this.WhenActivated(disposables =>
            {
                // RunTypeObs is mapped to true only to act as a trigger, and the merged value is
                // ignored. The handler reads the current ControlPaused and RunType properties, so
                // a change on either stream re-evaluates both. Nothing runs until one of them
                // emits, so the translated labels set in the constructor stay until then.
                autoController_.ControlPausedObs.Merge(autoController_.RunTypeObs.Select(_ => true))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ =>
                    {
                        // Pause takes precedence over run type. For example, paused with RunType
                        // RestartAxis shows Resume, not Restart at Point. The strings here are
                        // assigned literally, not passed through Translator.
                        if (autoController_.ControlPaused)
                        {
                            runVm_.IconKind = "Play";
                            runVm_.ToolTipDetail = "Resume program";
                            runVm_.Title = "Resume";
                        }
                        else
                        {
                            // A run type other than these three leaves the item with whatever
                            // labels it last had.
                            if (autoController_.RunType == NcProgramRunType.Main)
                            {
                                runVm_.IconKind = "Play";
                                runVm_.ToolTipDetail = "Run program";
                                runVm_.Title = "Run";
                            }
                            else if (autoController_.RunType == NcProgramRunType.SingleBlockRestart)
                            {
                                runVm_.IconKind = "ArrowRightBoldBox";
                                runVm_.ToolTipDetail = "Run restart program";
                                runVm_.Title = "Restart at Block";
                            }
                            else if (autoController_.RunType == NcProgramRunType.RestartAxis)
                            {
                                runVm_.IconKind = "ArrowRightBoldCircle";
                                runVm_.ToolTipDetail = "Run restart program";
                                runVm_.Title = "Restart at Point";
                            }
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
