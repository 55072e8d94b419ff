/*
 * Holds jog view models for an X, Y and Z layout, placed by axis index through AssignProxy and
 * cleared through RemoveProxy.
 */
namespace Solsarel.Cnc.Machine.Jogging.Gui
{
   using System;
   using ReactiveUI;

   public class MouseJog3LVm : JogButtonLayoutVm
   {
      private MouseAxisJogVm? xaxis_;
      private MouseAxisJogVm? yaxis_;
      private MouseAxisJogVm? zaxis_;

      /// <summary>
      /// Setters raise a change only when a different proxy is stored.
      /// </summary>
      public MouseAxisJogVm? XAxis { get => xaxis_; set => this.RaiseAndSetIfChanged(ref xaxis_, value); }

      public MouseAxisJogVm? YAxis { get => yaxis_; set => this.RaiseAndSetIfChanged(ref yaxis_, value); }

      public MouseAxisJogVm? ZAxis { get => zaxis_; set => this.RaiseAndSetIfChanged(ref zaxis_, value); }

      public override void AssignProxy(MouseAxisJogVm proxy)
      {
         if (proxy == null)
         {
            throw new ArgumentNullException(nameof(proxy));
         }

         // Only indices 0, 1 and 2 have slots; proxies for any other axis are ignored.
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
         }
      }

      public override void RemoveProxy(MouseAxisJogVm proxy)
      {
         // Checks the slots in order and clears only the first one that matches.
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
      }
   }
}
