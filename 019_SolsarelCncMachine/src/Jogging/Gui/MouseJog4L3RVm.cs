/*
 * Holds axis jog view models for a seven-slot layout, X, Y, Z, A, B, C and W, placed by axis
 * index. AssignProxy maps an index to its slot and RemoveProxy clears the slot holding a given
 * proxy. Each setter raises a property change only when a different proxy is stored.
 */
namespace Solsarel.Cnc.Machine.Jogging.Gui
{
   using System;
   using ReactiveUI;

   public class MouseJog4L3RVm : JogButtonLayoutVm
   {
      private MouseAxisJogVm? xaxis_;
      private MouseAxisJogVm? yaxis_;
      private MouseAxisJogVm? zaxis_;
      private MouseAxisJogVm? waxis_;
      private MouseAxisJogVm? caxis_;
      private MouseAxisJogVm? aaxis_;
      private MouseAxisJogVm? baxis_;

      public MouseAxisJogVm? XAxis { get => xaxis_; set => this.RaiseAndSetIfChanged(ref xaxis_, value); }

      public MouseAxisJogVm? YAxis { get => yaxis_; set => this.RaiseAndSetIfChanged(ref yaxis_, value); }

      public MouseAxisJogVm? ZAxis { get => zaxis_; set => this.RaiseAndSetIfChanged(ref zaxis_, value); }

      public MouseAxisJogVm? WAxis { get => waxis_; set => this.RaiseAndSetIfChanged(ref waxis_, value); }

      public MouseAxisJogVm? CAxis { get => caxis_; set => this.RaiseAndSetIfChanged(ref caxis_, value); }

      public MouseAxisJogVm? AAxis { get => aaxis_; set => this.RaiseAndSetIfChanged(ref aaxis_, value); }

      public MouseAxisJogVm? BAxis { get => baxis_; set => this.RaiseAndSetIfChanged(ref baxis_, value); }

      public override void AssignProxy(MouseAxisJogVm proxy)
      {
         if (proxy == null)
         {
            throw new ArgumentNullException(nameof(proxy));
         }

         // Indices 0 to 5 map to X, Y, Z, A, B and C in that order, and W sits at index 8, so 6, 7
         // and any other index have no slot and are ignored.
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
            case 3:
               AAxis = proxy;
               break;
            case 4:
               BAxis = proxy;
               break;
            case 5:
               CAxis = proxy;
               break;
            // For example, a proxy with AxisIndex 8 lands in WAxis, while one with AxisIndex 6 is
            // dropped without error.
            case 8:
               WAxis = proxy;
               break;
         }
      }

      public override void RemoveProxy(MouseAxisJogVm proxy)
      {
         // Slots are checked in the order X, Y, Z, A, B, C, W and only the first match is cleared;
         // a proxy that none of them holds leaves the layout unchanged.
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
         else if (AAxis == proxy)
         {
            AAxis = null;
         }
         else if (BAxis == proxy)
         {
            BAxis = null;
         }
         else if (CAxis == proxy)
         {
            CAxis = null;
         }
         else if (WAxis == proxy)
         {
            WAxis = null;
         }
      }
   }
}
