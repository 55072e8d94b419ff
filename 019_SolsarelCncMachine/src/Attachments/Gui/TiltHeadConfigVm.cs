/*
 * Edits a tilt head configuration through one child editor per field and sends it to a command
 * handler. The constructor creates a default model in the user's linear unit and degrees, builds
 * the editors from the model's field titles, and creates the two commands. On each activation it
 * copies Model into the editors and then watches each editor. Any change replaces Model with a new
 * TiltHeadConfig that differs only in that field. AssignModel takes a model from outside and
 * pushes it into the base class and into every editor.
 */
namespace Solsarel.Cnc.Machine.Attachments.Gui;

using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

public class TiltHeadConfigVm : EditableVmBase<TiltHeadConfig>
{
    /// <summary>
    /// Supplies both the execution target and the can-execute stream for both commands.
    /// </summary>
    private readonly ICommandHandler<MachineTiltHeadSettingCommand> handler_;

    public TiltHeadConfigVm(
        EditingVmCommonServices services,
        ICommandHandler<MachineTiltHeadSettingCommand> commandHandler)
        : base(services)
    {
        handler_ = commandHandler ?? throw new ArgumentNullException(nameof(commandHandler));

        AssignSettingsTitle = Translator.Translate("Save Settings");
        MeasureTitle = Translator.Translate("Measure");

        // Must be assigned before CreateViewModels, which reads each field's title from Model.
        Model = TiltHeadConfig.GetDefaultConfig(
            Services.UnitDetailProvider.GetUserUnit(UnitDetailType.Linear),
            Services.UnitDetailProvider.GetUnitByAbbreviation("deg"));

        CreateViewModels();

        // Both commands follow the handler's enabled stream on the dispatcher and send the whole
        // current Model. They differ only in the boolean flag: false for saving, true for
        // measuring.
        AssignSettings = ReactiveCommand.Create(
            execute: () =>
            {
                var command = new MachineTiltHeadSettingCommand(Model, false);
                handler_.Execute(command);
            },
            canExecute: handler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

        MeasureOffset = ReactiveCommand.Create(
            execute: () =>
            {
                var command = new MachineTiltHeadSettingCommand(Model, true);
                handler_.Execute(command);
            },
            canExecute: handler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

        // Each activation resyncs the editors from Model and then installs the watchers. Their
        // subscriptions go into disposables, so they end on deactivation and are created again on
        // the next activation.
        this.WhenActivated(disposables =>
        {
            // Runs before the watchers are installed, so any value a watcher reads right away
            // already equals the model field and the equality check leaves Model unchanged.
            UpdateVmsWithModel(Model);

            // The two position editors are activated here so their own Model values are live
            // before the watchers below read them.
            Joint1OffsetVm.Activator.Activate();
            ToolPositionVm.Activator.Activate();

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.IndexVm.UserInput.Value,
                setModelValue: index =>
                {
                    // Every watcher follows the same pattern. A value equal to the stored field
                    // returns early and keeps the current Model instance. Otherwise it rebuilds
                    // the whole config, copying the other eight fields from the current Model in
                    // the constructor's argument order. Adding a field means updating all nine
                    // rebuilds.
                    if (index == Model.Index.Value) return;
                    else
                        Model = new TiltHeadConfig(
                            index,
                            Model.Description.Value,
                            Model.ToolIndex.Value,
                            Model.Joint2SOffset.Value,
                            Model.Joint2AOffset.Value,
                            Model.Joint2Alpha.Value,
                            Model.Joint1Offset.Value,
                            Model.ToolPosition.Value,
                            Model.WPlasmaCutPosition.Value);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.DescriptionVm.Value,
                setModelValue: desc =>
                {
                    if (desc == Model.Description.Value) return;
                    else
                        Model = new TiltHeadConfig(
                            Model.Index.Value,
                            desc,
                            Model.ToolIndex.Value,
                            Model.Joint2SOffset.Value,
                            Model.Joint2AOffset.Value,
                            Model.Joint2Alpha.Value,
                            Model.Joint1Offset.Value,
                            Model.ToolPosition.Value,
                            Model.WPlasmaCutPosition.Value);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.ToolIndexVm.UserInput.Value,
                setModelValue: toolIndex =>
                {
                    if (toolIndex == Model.ToolIndex.Value) return;
                    else
                        Model = new TiltHeadConfig(
                            Model.Index.Value,
                            Model.Description.Value,
                            toolIndex,
                            Model.Joint2SOffset.Value,
                            Model.Joint2AOffset.Value,
                            Model.Joint2Alpha.Value,
                            Model.Joint1Offset.Value,
                            Model.ToolPosition.Value,
                            Model.WPlasmaCutPosition.Value);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.Joint1OffsetVm.Model,
                setModelValue: offset =>
                {
                    // Composite positions are compared by value with ValueEquals, so an editor
                    // that produces an equal but distinct position does not replace Model.
                    if (offset.ValueEquals(Model.Joint1Offset.Value)) return;
                    else Model = new TiltHeadConfig(
                        Model.Index.Value,
                        Model.Description.Value,
                        Model.ToolIndex.Value,
                        Model.Joint2SOffset.Value,
                        Model.Joint2AOffset.Value,
                        Model.Joint2Alpha.Value,
                        offset,
                        Model.ToolPosition.Value,
                        Model.WPlasmaCutPosition.Value);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.Joint2SOffsetVm.UserInput.Value,
                setModelValue: soffset =>
                {
                    // Doubles are compared within the editor's ScaledVariance. A typed value
                    // within that tolerance of the stored one counts as unchanged, and Model is
                    // not rebuilt.
                    if (soffset.IsEqual(Model.Joint2SOffset.Value, Joint2SOffsetVm.ScaledVariance)) return;
                    else Model = new TiltHeadConfig(
                        Model.Index.Value,
                        Model.Description.Value,
                        Model.ToolIndex.Value,
                        soffset,
                        Model.Joint2AOffset.Value,
                        Model.Joint2Alpha.Value,
                        Model.Joint1Offset.Value,
                        Model.ToolPosition.Value,
                        Model.WPlasmaCutPosition.Value);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.Joint2AOffsetVm.UserInput.Value,
                setModelValue: aoffset =>
                {
                    // Same tolerance rule as above, using this editor's own ScaledVariance.
                    if (aoffset.IsEqual(Model.Joint2AOffset.Value, Joint2AOffsetVm.ScaledVariance)) return;
                    else Model = new TiltHeadConfig(
                        Model.Index.Value,
                        Model.Description.Value,
                        Model.ToolIndex.Value,
                        Model.Joint2SOffset.Value,
                        aoffset,
                        Model.Joint2Alpha.Value,
                        Model.Joint1Offset.Value,
                        Model.ToolPosition.Value,
                        Model.WPlasmaCutPosition.Value);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.Joint2AlphaVm.UserInput.Value,
                setModelValue: alpha =>
                {
                    // Same tolerance rule, using the angle editor's ScaledVariance.
                    if (alpha.IsEqual(Model.Joint2Alpha.Value, Joint2AlphaVm.ScaledVariance)) return;
                    else Model = new TiltHeadConfig(
                        Model.Index.Value,
                        Model.Description.Value,
                        Model.ToolIndex.Value,
                        Model.Joint2SOffset.Value,
                        Model.Joint2AOffset.Value,
                        alpha,
                        Model.Joint1Offset.Value,
                        Model.ToolPosition.Value,
                        Model.WPlasmaCutPosition.Value);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.WPlasmaCutPositionVm.UserInput.Value,
                setModelValue: wCutPosition =>
                {
                    // Same tolerance rule, using this editor's own ScaledVariance.
                    if (wCutPosition.IsEqual(Model.WPlasmaCutPosition.Value, WPlasmaCutPositionVm.ScaledVariance)) return;
                    else Model = new TiltHeadConfig(
                        Model.Index.Value,
                        Model.Description.Value,
                        Model.ToolIndex.Value,
                        Model.Joint2SOffset.Value,
                        Model.Joint2AOffset.Value,
                        Model.Joint2Alpha.Value,
                        Model.Joint1Offset.Value,
                        Model.ToolPosition.Value,
                        wCutPosition);
                },
                disposables);

            this.WatchVmValue(
                schedulerProvider: SchedulerProvider,
                vmObsExpression: (TiltHeadConfigVm vm) => vm.ToolPositionVm.Model,
                setModelValue: position =>
                {
                    // Compared by value like the joint 1 offset, for the same reason.
                    if (position.ValueEquals(Model.ToolPosition.Value)) return;
                    else Model = new TiltHeadConfig(
                        Model.Index.Value,
                        Model.Description.Value,
                        Model.ToolIndex.Value,
                        Model.Joint2SOffset.Value,
                        Model.Joint2AOffset.Value,
                        Model.Joint2Alpha.Value,
                        Model.Joint1Offset.Value,
                        position,
                        Model.WPlasmaCutPosition.Value);
                },
                disposables);
        });
    }

    public ReactiveCommand<Unit, Unit> AssignSettings { get; }

    public ReactiveCommand<Unit, Unit> MeasureOffset { get; }

    public TitledIntTextBoxVm IndexVm
    {
        get;
        private set;
    }

    public TitledValueVm<string> DescriptionVm
    {
        get;
        private set;
    }

    public TitledIntTextBoxVm ToolIndexVm
    {
        get;
        private set;
    }

    public UnitizedPositionVm Joint1OffsetVm
    {
        get;
        private set;
    }

    public TitledDoubleTextBoxVm Joint2SOffsetVm
    {
        get;
        private set;
    }

    public TitledDoubleTextBoxVm Joint2AOffsetVm
    {
        get;
        private set;
    }

    public TitledDoubleTextBoxVm Joint2AlphaVm
    {
        get;
        private set;
    }

    public TitledDoubleTextBoxVm WPlasmaCutPositionVm
    {
        get;
        private set;
    }

    public UnitizedPositionVm ToolPositionVm
    {
        get;
        private set;
    }

    public string AssignSettingsTitle
    {
        get;
    }

    public string MeasureTitle
    {
        get;
    }

    /// <summary>
    /// A null model throws before any editor changes. The two position editors are given their
    /// parts first, then the base class receives the model, and then the remaining editors are
    /// filled from it.
    /// </summary>
    public override void AssignModel(TiltHeadConfig model)
    {
        if (model is null) throw new ArgumentNullException(nameof(model));

        Joint1OffsetVm.AssignModel(model.Joint1Offset.Value);
        ToolPositionVm.AssignModel(model.ToolPosition.Value);

        base.AssignModel(model);
        UpdateVmsWithModel(model);
    }

    /// <summary>
    /// A null model leaves every editor untouched. Values, display units and number formats are all
    /// taken from the model passed in.
    /// </summary>
    private void UpdateVmsWithModel(TiltHeadConfig? model)
    {
        if (model is not null)
        {
            IndexVm.SetValue(model.Index.Value);
            DescriptionVm.Value = model.Description.Value;
            ToolIndexVm.SetValue(model.ToolIndex.Value);
            Joint2SOffsetVm.SetValue(model.Joint2SOffset.Value);
            Joint2AOffsetVm.SetValue(model.Joint2AOffset.Value);
            Joint2AlphaVm.SetValue(model.Joint2Alpha.Value);
            WPlasmaCutPositionVm.SetValue(model.WPlasmaCutPosition.Value);

            // Display units for all double editors come from the Joint1Offset value rather than
            // the user setting. Its linear unit labels the S offset, A offset and W cut position,
            // and its angular unit labels Alpha. A model whose Joint1Offset uses other units
            // therefore relabels those fields too.
            var linearUnits = model.Joint1Offset.Value.LinearUnits;
            var linearValueFormat = Services.UnitDetailProvider.GetValueFormat(linearUnits);

            var angularUnits = model.Joint1Offset.Value.AngularUnits;
            var angularValueFormat = Services.UnitDetailProvider.GetValueFormat(angularUnits);

            Joint2SOffsetVm.SetDisplayUnits(linearUnits.Abbreviation);
            Joint2SOffsetVm.SetValueFormat(linearValueFormat.BaseFormatString, linearValueFormat.BasePrecision);

            Joint2AOffsetVm.SetDisplayUnits(linearUnits.Abbreviation);
            Joint2AOffsetVm.SetValueFormat(linearValueFormat.BaseFormatString, linearValueFormat.BasePrecision);

            Joint2AlphaVm.SetDisplayUnits(angularUnits.Abbreviation);
            Joint2AlphaVm.SetValueFormat(angularValueFormat.BaseFormatString, angularValueFormat.BasePrecision);

            WPlasmaCutPositionVm.SetDisplayUnits(linearUnits.Abbreviation);
            WPlasmaCutPositionVm.SetValueFormat(linearValueFormat.BaseFormatString, linearValueFormat.BasePrecision);
        }
    }

    private void CreateViewModels()
    {
        // The integer editors accept the full int range and the double editors the full double
        // range, so these editors apply no range limit of their own.
        IndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.Index.Title), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
        DescriptionVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.Description.Title) };

        // Position editors are built from the shared services. Their values arrive later through
        // AssignModel or activation, not through SetValue as for the text editors.
        Joint1OffsetVm = new UnitizedPositionVm(Services) { Title = Translator.Translate(Model.Joint1Offset.Title) };

        Joint2SOffsetVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.Joint2SOffset.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
        Joint2AOffsetVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.Joint2AOffset.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
        Joint2AlphaVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.Joint2Alpha.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
        WPlasmaCutPositionVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.WPlasmaCutPosition.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);

        ToolPositionVm = new UnitizedPositionVm(Services) { Title = Translator.Translate(Model.ToolPosition.Title) };

        ToolIndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.ToolIndex.Title), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
    }
}
