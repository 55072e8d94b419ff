/*
 * Wraps a bus-level EtherCAT status together with its per-device view models, and passes each
 * device's status on to that device's amplifier view model when one is attached. Setting a
 * device's Status raises change notification and also writes the same value into
 * Amplifier.EthercatStatus. The amplifier's enabled, fault and in-position texts therefore follow
 * the bus state without a subscription of their own.
 */
using System.Collections.Generic;
using System.Linq;

using Solsarel.Cnc.Machine.Io;

using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status
{
   public sealed class EthercatBusStatusVm : ReactiveObject
   {
      /// <summary>
      /// Null-forgiven because the constructor assigns Status at once, so no reader sees the null.
      /// </summary>
      EthercatDiagnosticStatus status_ = null!;
      public EthercatDiagnosticStatus Status
      {
         get => status_;
         set => this.RaiseAndSetIfChanged(ref status_, value);
      }

      public IReadOnlyList<EthercatDeviceStatusVm> Devices { get; }

      public EthercatBusStatusVm( EthercatDiagnosticStatus status,
                                  IEnumerable<EthercatDeviceStatusVm> devices )
      {
         Status  = status;
         // ToList copies the sequence, so later changes to the caller's collection do not alter
         // Devices; a null devices argument throws here.
         Devices = devices.ToList().AsReadOnly();
      }
   }

   public sealed class EthercatDeviceStatusVm : ReactiveObject
   {
      EthercatDiagnosticStatus  status_ = null!;
      public string             Location { get; }
      public AmplifierStatusVm? Amplifier { get; }

      public EthercatDiagnosticStatus Status
      {
         get => status_;
         set
         {
            this.RaiseAndSetIfChanged( ref status_, value );

            // A device without an amplifier only stores its own status.
            if( Amplifier != null )
            {
               Amplifier.EthercatStatus = value;
            }
         }
      }

      public EthercatDeviceStatusVm( EthercatDiagnosticStatus status,
                                     AmplifierStatusVm? amplifier )
      {
         // Amplifier must be assigned before Status so the setter can forward the first status to
         // it; in the other order the amplifier's EthercatStatus would stay null until the next
         // update. A null status throws when Node is read.
         Location  = $"Position {status.Node.Position}";
         Amplifier = amplifier;
         Status    = status;
      }
   }
}
