/*
 * Edits a position with units through seven titled double boxes: X, Y, Z and W in linear units,
 * and A, B and C in angular units. AssignModel shows the model in the boxes. Each box is watched,
 * and a committed value that differs from the model builds a new UnitizedPosition as Model.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Numeric;
using Solsarel.Core.Numeric.Gui;
using Solsarel.Core.Units;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Edits a <see cref="UnitizedPosition"/> axis by axis, shown in the position's own units.
    /// A committed axis value replaces Model with a new position in the same units (other axes
    /// kept); with no Model, edits change nothing.
    /// </summary>
    public class UnitizedPositionVm : EditableVmBase<UnitizedPosition>
    {
        public UnitizedPositionVm(EditingVmCommonServices services)
            : base(services)
        {
            PositionVm = new PositionVm(SchedulerProvider, Translator);

            Watch(PositionVm.XVm, (p, v) => p.X = v);
            Watch(PositionVm.YVm, (p, v) => p.Y = v);
            Watch(PositionVm.ZVm, (p, v) => p.Z = v);
            Watch(PositionVm.AVm, (p, v) => p.A = v);
            Watch(PositionVm.BVm, (p, v) => p.B = v);
            Watch(PositionVm.CVm, (p, v) => p.C = v);
            Watch(PositionVm.WVm, (p, v) => p.W = v);
        }

        public PositionVm PositionVm { get; }

        public override void AssignModel(UnitizedPosition model)
        {
            // The base call comes first, so any axis change set off by the SetValue calls below is
            // compared with the new Model's position; being equal, it makes no new Model. A null
            // model leaves the boxes showing their old values.
            base.AssignModel(model);
            if (model == null) { return; }

            ShowUnits(model.LinearUnits, PositionVm.XVm, PositionVm.YVm, PositionVm.ZVm, PositionVm.WVm);
            ShowUnits(model.AngularUnits, PositionVm.AVm, PositionVm.BVm, PositionVm.CVm);

            var position = model.Position;
            PositionVm.XVm.SetValue(position.X);
            PositionVm.YVm.SetValue(position.Y);
            PositionVm.ZVm.SetValue(position.Z);
            PositionVm.AVm.SetValue(position.A);
            PositionVm.BVm.SetValue(position.B);
            PositionVm.CVm.SetValue(position.C);
            PositionVm.WVm.SetValue(position.W);
        }

        private void ShowUnits(UnitDetail unit, params TitledDoubleTextBoxVm[] axes)
        {
            // With no unit, the axes keep their units and format; with no provider or no format,
            // only the abbreviation changes.
            if (unit == null) { return; }
            var format = UnitDetailProvider?.GetValueFormat(unit);
            foreach (var axis in axes)
            {
                axis.SetDisplayUnits(unit.Abbreviation);
                if (format != null)
                {
                    axis.SetValueFormat(format.BaseFormatString, format.BasePrecision);
                }
            }
        }

        private void Watch(TitledDoubleTextBoxVm axis, Action<Position, double> setAxis)
        {
            // Skip(1) drops the value that WhenAnyValue gives on subscribing, so building the view
            // model writes nothing.
            axis.UserInput.WhenAnyValue(x => x.Value)
                .Skip(1)
                .Subscribe(value =>
                {
                    if (Model == null) { return; }
                    // Example: with Model at X=10, committing 12 on X gives a new Position with
                    // X=12, which differs, so Model becomes a new UnitizedPosition with the same
                    // units.
                    var position = new Position(Model.Position);
                    setAxis(position, value);
                    if (position.Equals(Model.Position)) { return; }
                    Model = new UnitizedPosition(Model.LinearUnits, Model.AngularUnits, position);
                });
        }
    }
}
