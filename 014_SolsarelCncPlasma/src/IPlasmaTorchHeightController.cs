/*
 * Contract for a torch height controller: enable, active and voltage inputs, a lockout output, and
 * settable correction gains, divisor, manual offset and arc-ok flag. The applied Z offset and
 * active unit are read-only, and a separate method selects the THC profile for a material profile
 * type.
 */
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using System.ComponentModel;

namespace Solsarel.Cnc.Plasma
{
  public interface IPlasmaTorchHeightController : INotifyPropertyChanged
  {
    #region Properties

    IMachineInput<bool> ThcEnabled { get; }

    IMachineInput<bool> ThcActive { get; }

    IMachineOutput<bool> ThcLockout { get;}

    IMachineInput<double> MeasuredVoltage { get; }

    IMachineInput<double> DesiredVoltage { get; }

    double AppliedZOffset { get; }

    double ManualZOffset { get; set; }

    UnitDetail ActiveUnit { get; }

    bool HasArcOk { get; set; }

    double CorrectionKp { get; set; }

    double CorrectionKd { get; set; }

    double Divisor { get; set; }

    #endregion

    void SetActiveThcProfile(MaterialProfileType profileType);
  }
}
