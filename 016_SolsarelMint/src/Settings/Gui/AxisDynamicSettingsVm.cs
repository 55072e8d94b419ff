/*
 * Builds the settings page that lists dynamic settings for the machine axes. On activation it
 * subscribes to the dynamic axis cache and pairs each config with the machine axis of the same
 * index. It wraps each pair in an AxisDynamicConfigVm shown in the user's units and exposes the
 * sorted wrappers through AxisVms. Leaving activation disposes the pipeline, and the wrappers with
 * it.
 */
namespace Solsarel.Mint.Settings.Gui;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Axis;
using Solsarel.Cnc.Machine.Axis.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using ReactiveUI;

/// <summary>
/// Gui VM for axis dynamic settings.
/// </summary>
public class AxisDynamicSettingsVm : VmBase, ISettingsVm
{
    private EditingVmCommonServices services_ = null!;
    private readonly ICommandHandler<MachineDynamicAxisSettingCommand> axisSettingHandler_;
    private readonly IObservableCache<AxisDynamicConfig, int> machineDynamicAxes_;
    private readonly IEnumerable<MachineAxisConfig> machineAxes_;
    private readonly UnitDetail machineLinearUnits_;
    private readonly UnitDetail machineAngularUnits_;

    /// <summary>
    /// Stays null until the first activation, when Bind assigns it, so anything that reads AxisVms
    /// earlier sees null.
    /// </summary>
    private ReadOnlyObservableCollection<AxisDynamicConfigVm> axisVms_ = null!;
    /// <summary>
    /// Gets the collection of config VMs for each axis.
    /// </summary>
    public ReadOnlyObservableCollection<AxisDynamicConfigVm> AxisVms => axisVms_;

    public AxisDynamicSettingsVm(
        EditingVmCommonServices services,
        ICommandHandler<MachineDynamicAxisSettingCommand> axisSettingHandler,
        IEnumerable<MachineAxisConfig> machineAxes,
        IObservableCache<AxisDynamicConfig, int> machineDynamicAxes,
        UnitDetail machineLinearUnits,
        UnitDetail machineAngularUnits)
        : base(services.SchedulerProvider, services.Translator)
    {
        services_ = services ?? throw new ArgumentNullException(nameof(services));
        axisSettingHandler_ = axisSettingHandler ?? throw new ArgumentNullException(nameof(axisSettingHandler));
        machineAxes_ = machineAxes ?? throw new ArgumentNullException(nameof(machineAxes));
        machineDynamicAxes_ = machineDynamicAxes ?? throw new ArgumentNullException(nameof(machineDynamicAxes));
        machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException(nameof(machineLinearUnits));
        machineAngularUnits_ = machineAngularUnits ?? throw new ArgumentNullException(nameof(machineAngularUnits));

        Title = Translator.Translate("Axes");

        this.WhenActivated(disposables =>
        {
            // Connect first emits the existing configs and then later changes. DisposeMany
            // disposes a wrapper when its config is removed or replaced, or when the pipeline
            // ends. Sorting by model index gives ascending axis order, so indexes 2, 0, 1 appear
            // as 0, 1, 2.
            var axisControlBindings = machineDynamicAxes_.Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Transform(conf =>
                {
                    // Matching is by index value. Each dynamic config needs a machine axis with
                    // the same index, because the found axis is used without a check for its unit
                    // type below.
                    var mac = machineAxes_.FirstOrDefault(x => x.Index.Value == conf.Index.Value);
                    AxisDynamicConfigVm configVm = new(
                        this.services_,
                        machineLinearUnits_,
                        machineAngularUnits_,
                        axisSettingHandler_,
                        mac!);
                    // The model is converted to the user's unit for the axis's unit type before it
                    // is assigned, so editing happens in user units while the machine linear and
                    // angular units go to the wrapper separately.
                    configVm.AssignModel(conf.GetInNewUnits(this.services_.UnitDetailProvider.GetUserUnit(mac!.UnitType)));
                    return configVm;
                })
                .DisposeMany()
                .Sort(SortExpressionComparer<AxisDynamicConfigVm>.Ascending(x => x.Model?.Index.Value!))
                .Bind(out axisVms_)
                .Subscribe()
                .DisposeWith(disposables);
        });
    }
}
