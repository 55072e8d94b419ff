/*
 * Binds a process picker and a quality picker to an IPlasmaTechSelectionController in both
 * directions. On activation it first copies the controller's current TechSelection into
 * SelectedQuality and SelectedProcess. It then sets up three watchers: two send a user's non-null
 * pick to SelectQuality or SelectProcess, and one copies the controller's active quality and
 * process back into the properties. The controller's TechSelection is the source of truth, and the
 * redundant-selection checks stop a value from bouncing back to the controller that already holds
 * it.
 */
using System;
using System.Reactive.Disposables;
using DynamicData;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class CutSettingSelectionVm : PlasmaTechSelectionVmBase
    {
        /// <summary>
        /// Supplies both option lists and receives selections. The activation closures use the
        /// constructor parameter, which is this same instance.
        /// </summary>
        private readonly IPlasmaTechSelectionController consumableControl_;

        private PlasmaProcess selectedProcess_;
        private PlasmaQualityWrapper selectedQuality_;

        public string CutSettingTitle { get; }
        public string QualityTitle { get; }
        public string ProcessTitle { get; }

        /// <summary>
        /// Forwarded straight from the controller with no copy kept here, so the list reflects
        /// whatever the controller currently holds.
        /// </summary>
        public IObservableList<PlasmaProcess> AvailableProcesses => consumableControl_.AvailableProcesses;
        public IObservableList<PlasmaQualityWrapper> AvailableQualities => consumableControl_.AvailableQualities;

        public PlasmaProcess SelectedProcess
        {
            get => selectedProcess_;
            set => this.RaiseAndSetIfChanged(ref selectedProcess_, value);
        }

        public PlasmaQualityWrapper SelectedQuality
        {
            get => selectedQuality_;
            set => this.RaiseAndSetIfChanged(ref selectedQuality_, value);
        }

        public CutSettingSelectionVm(PlasmaTechSelectionVmCommonServices commonServices,
            IPlasmaTechSelectionController consumableControl)
            : base(commonServices)
        {
            consumableControl_ = consumableControl ?? throw new ArgumentNullException(nameof(consumableControl));
            CutSettingTitle = Translator.Translate("Cut Settings");
            QualityTitle = Translator.Translate("Quality");
            ProcessTitle = Translator.Translate("Process");

            // Every watcher is registered on each activation and disposed with disposables on
            // deactivation, so no picks are forwarded while the view is inactive.
            this.WhenActivated(disposables =>
            {
                // init vms
                InitVms();

                // quality selection
                this.WatchVmValue(SchedulerProvider, x => x.SelectedQuality, quality =>
                {
                    // dont accept null
                    if (quality == null)
                    {
                        return;
                    }

                    // check for redundant selection
                    var sel = consumableControl.TechSelection;
                    // When the answer watcher below copies ActiveQuality into SelectedQuality,
                    // this watcher fires with that same object, and returning here keeps it from
                    // being sent back to SelectQuality. The comparison is by reference unless the
                    // type overloads ==.
                    if (sel?.ActiveQuality == quality)
                    {
                        return;
                    }

                    // select new quality
                    consumableControl.SelectQuality(quality);
                }, disposables, 250);

                // process selection
                this.WatchVmValue(SchedulerProvider, x => x.SelectedProcess, process =>
                {
                    // dont accept null
                    if (process == null)
                    {
                        return;
                    }

                    // check for redundant selection
                    var sel = consumableControl.TechSelection;
                    if (sel?.ActiveProcess == process)
                    {
                        return;
                    }

                    // select new process
                    consumableControl.SelectProcess(process);
                }, disposables, 250);

                // answers
                this.WatchVmValue(SchedulerProvider, x => x.consumableControl_.TechSelection, sel =>
                {
                    // check for nulls
                    if (sel == null)
                    {
                        // A null selection clears both pickers. The pick watchers ignore null, so
                        // this clear is never forwarded to the controller.
                        SelectedQuality = null;
                        SelectedProcess = null;
                        return;
                    }

                    // Assigns only on a real difference, which avoids an extra change notification
                    // and another pass through the quality watcher. A null ActiveQuality clears
                    // the shown quality here.
                    if (SelectedQuality != sel.ActiveQuality)
                    {
                        SelectedQuality = sel.ActiveQuality;
                    }

                    if (SelectedProcess != sel.ActiveProcess)
                    {
                        SelectedProcess = sel.ActiveProcess;
                    }
                }, disposables, 1);
            });
        }

        /// <summary>
        /// Copies only the non-null parts of an existing selection, so a value already held in a
        /// property is kept when the controller has none for it. It runs before the watchers are
        /// set up.
        /// </summary>
        private void InitVms()
        {
            // check for existing selection
            var sel = consumableControl_.TechSelection;
            if (sel != null)
            {
                // just pass the quality
                if (sel.ActiveQuality != null)
                {
                    SelectedQuality = sel.ActiveQuality;
                }

                if (sel.ActiveProcess != null)
                {
                    SelectedProcess = sel.ActiveProcess;
                }
            }
        }
    }
}
