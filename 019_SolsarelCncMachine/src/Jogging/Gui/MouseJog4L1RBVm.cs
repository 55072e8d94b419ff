/*
 * Fills an X, Y, Z, W and B layout with axis jog view models, matched by axis coordinate letter
 * rather than by index. AssignProxy picks the slot from the letter, and RemoveProxy clears the
 * slot that holds a given proxy.
 */
namespace Solsarel.Cnc.Machine.Jogging.Gui
{
   using System;
   using ReactiveUI;

   public class MouseJog4L1RBVm : JogButtonLayoutVm
   {
      private MouseAxisJogVm? xaxis_;
      private MouseAxisJogVm? yaxis_;
      private MouseAxisJogVm? zaxis_;
      private MouseAxisJogVm? waxis_;
      private MouseAxisJogVm? baxis_;

      public MouseAxisJogVm? XAxis { get => xaxis_; set => this.RaiseAndSetIfChanged(ref xaxis_, value); }

      public MouseAxisJogVm? YAxis { get => yaxis_; set => this.RaiseAndSetIfChanged(ref yaxis_, value); }

      public MouseAxisJogVm? ZAxis { get => zaxis_; set => this.RaiseAndSetIfChanged(ref zaxis_, value); }

      public MouseAxisJogVm? WAxis { get => waxis_; set => this.RaiseAndSetIfChanged(ref waxis_, value); }

      public MouseAxisJogVm? BAxis { get => baxis_; set => this.RaiseAndSetIfChanged(ref baxis_, value); }

      public override void AssignProxy(MouseAxisJogVm proxy)
      {
         if (proxy == null)
         {
            throw new ArgumentNullException(nameof(proxy));
         }

         // The string switch compares exactly, so a lowercase coordinate such as "x" matches no
         // case; A, C and any other letter are ignored as well.
         switch (proxy.AxisCoordinate)
         {
            case "X":
               XAxis = proxy;
               break;
            case "Y":
               YAxis = proxy;
               break;
            case "Z":
               ZAxis = proxy;
               break;
            case "B":
               BAxis = proxy;
               break;
            case "W":
               WAxis = proxy;
               break;
         }
      }

      /// <summary>
      /// Slots are tested in the order X, Y, Z, B, W and only the first match is cleared; a proxy
      /// that no slot holds changes nothing.
      /// </summary>
      public override void RemoveProxy(MouseAxisJogVm proxy)
      {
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
         else if (BAxis == proxy)
         {
            BAxis = null;
         }
         else if (WAxis == proxy)
         {
            WAxis = null;
         }
      }
   }
}
