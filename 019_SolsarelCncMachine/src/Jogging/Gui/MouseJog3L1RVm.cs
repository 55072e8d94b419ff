/*
 * Places axis jog view models into a layout with X, Y and Z slots and one rotary slot, chosen by
 * axis index. AssignProxy puts a proxy into its slot and RemoveProxy clears the slot that holds
 * it; each change raises a property notification.
 */
namespace Solsarel.Cnc.Machine.Jogging.Gui
{
   using System;
   using ReactiveUI;

   public class MouseJog3L1RVm : JogButtonLayoutVm
   {
      private MouseAxisJogVm? xaxis_;
      private MouseAxisJogVm? yaxis_;
      private MouseAxisJogVm? zaxis_;
      private MouseAxisJogVm? rotaryAxis_;

      public MouseAxisJogVm? XAxis { get => xaxis_; set => this.RaiseAndSetIfChanged(ref xaxis_, value); }

      public MouseAxisJogVm? YAxis { get => yaxis_; set => this.RaiseAndSetIfChanged(ref yaxis_, value); }

      public MouseAxisJogVm? ZAxis { get => zaxis_; set => this.RaiseAndSetIfChanged(ref zaxis_, value); }

      public MouseAxisJogVm? RotaryAxis { get => rotaryAxis_; set => this.RaiseAndSetIfChanged(ref rotaryAxis_, value); }

      public override void AssignProxy(MouseAxisJogVm proxy)
      {
         if (proxy == null)
         {
            throw new ArgumentNullException(nameof(proxy));
         }

         // Indices outside 0 to 4 are ignored, and a second proxy with the same index replaces the
         // first.
         switch (proxy.AxisIndex)
         {
            case 0:
               XAxis = proxy;
               break;
            case 1:
               YAxis = proxy;
               break;
            case 2:
               ZAxis = proxy;
               break;
            // Indices 3 and 4 share the rotary slot, so the proxy assigned last is the one held.
            case 3:
            case 4:
               RotaryAxis = proxy;
               break;
         }
      }

      public override void RemoveProxy(MouseAxisJogVm proxy)
      {
         // Only the first matching slot is cleared; a proxy that no slot holds leaves every slot
         // as it is.
         if (XAxis == proxy)
         {
            XAxis = null;
         }
         else if (YAxis == proxy)
         {
            YAxis = null;
         }
         else if (ZAxis == proxy)
         {
            ZAxis = null;
         }
         else if (RotaryAxis == proxy)
         {
            RotaryAxis = null;
         }
      }
   }
}
