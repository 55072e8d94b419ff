/*
 * Declares the ReactiveUI user-control base that ties a WPF view to an EtherCAT diagnostic status
 * object.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Solsarel.Cnc.Machine.Io;

using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status
{
   public class EthercatStatusViewBase : ReactiveUserControl<EthercatDiagnosticStatus> { }
}
