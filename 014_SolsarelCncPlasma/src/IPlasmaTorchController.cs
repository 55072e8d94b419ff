/*
 * Contract for a torch controller: torch-on and arc-ok inputs, force-on and dry-run outputs, and a
 * duty cycle that can be read directly or followed as a stream.
 */
using Solsarel.Cnc.Machine.Io;
using System;
using System.ComponentModel;
using System.Reactive;

namespace Solsarel.Cnc.Plasma
{
  public interface IPlasmaTorchController : INotifyPropertyChanged
  {
    #region Properties

    IMachineInput<bool> TorchOn { get; }

    IMachineInput<bool> ArcOk { get; }

    IMachineOutput<bool> ForceTorchOn { get; }

    IMachineOutput<bool> DryRun { get; }

    IObservable<double> DutyCycleObs { get; }
    double DutyCycle { get; }

    #endregion
  }
}
