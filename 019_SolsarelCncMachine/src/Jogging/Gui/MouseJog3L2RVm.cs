/*
 * Places axis jog view models into a five-slot layout, X, Y and Z plus A and B, chosen by axis
 * index. AssignProxy fills a slot and RemoveProxy empties the slot holding the given proxy; the
 * setters raise change notifications only when a slot's value actually changes.
 */
namespace Solsarel.Cnc.Machine.Jogging.Gui
{
   using System;
   using ReactiveUI;

   public class MouseJog3L2RVm : JogButtonLayoutVm
   {
      private MouseAxisJogVm? xaxis_;
      private MouseAxisJogVm? yaxis_;
      private MouseAxisJogVm? zaxis_;
      private MouseAxisJogVm? aaxis_;
      private MouseAxisJogVm? baxis_;

      public MouseAxisJogVm? XAxis { get => xaxis_; set => this.RaiseAndSetIfChanged(ref xaxis_, value); }

      public MouseAxisJogVm? YAxis { get => yaxis_; set => this.RaiseAndSetIfChanged(ref yaxis_, value); }

      public MouseAxisJogVm? ZAxis { get => zaxis_; set => this.RaiseAndSetIfChanged(ref zaxis_, value); }

      public MouseAxisJogVm? AAxis { get => aaxis_; set => this.RaiseAndSetIfChanged(ref aaxis_, value); }

      public MouseAxisJogVm? BAxis { get => baxis_; set => this.RaiseAndSetIfChanged(ref baxis_, value); }

      public override void AssignProxy(MouseAxisJogVm proxy)
      {
         if (proxy == null)
         {
            throw new ArgumentNullException(nameof(proxy));
         }

         // The index maps straight to a slot: 0 to X, 1 to Y, 2 to Z, 3 to A and 4 to B. Other
         // indices are dropped without error, and assigning an index again overwrites its slot.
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
         }
      }

      public override void RemoveProxy(MouseAxisJogVm proxy)
      {
         // Null is not rejected here; it matches the first empty slot, which is already null, so
         // nothing changes and no notification is raised.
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
      }
   }
}
