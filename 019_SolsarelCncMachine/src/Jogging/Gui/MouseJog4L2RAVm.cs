/*
 * Keeps axis jog view models for an X, Y, Z, W, A and B layout, choosing each slot by the proxy's
 * coordinate letter. AssignProxy fills a slot and RemoveProxy clears it again. Each property
 * setter raises a notification only when the stored proxy is different, so only the changed slot
 * is reported.
 */
namespace Solsarel.Cnc.Machine.Jogging.Gui
{
   using System;
   using ReactiveUI;

   public class MouseJog4L2RAVm : JogButtonLayoutVm
   {
      private MouseAxisJogVm? xaxis_;
      private MouseAxisJogVm? yaxis_;
      private MouseAxisJogVm? zaxis_;
      private MouseAxisJogVm? waxis_;
      private MouseAxisJogVm? aaxis_;
      private MouseAxisJogVm? baxis_;

      public MouseAxisJogVm? XAxis { get => xaxis_; set => this.RaiseAndSetIfChanged(ref xaxis_, value); }

      public MouseAxisJogVm? YAxis { get => yaxis_; set => this.RaiseAndSetIfChanged(ref yaxis_, value); }

      public MouseAxisJogVm? ZAxis { get => zaxis_; set => this.RaiseAndSetIfChanged(ref zaxis_, value); }

      public MouseAxisJogVm? WAxis { get => waxis_; set => this.RaiseAndSetIfChanged(ref waxis_, value); }

      public MouseAxisJogVm? AAxis { get => aaxis_; set => this.RaiseAndSetIfChanged(ref aaxis_, value); }

      public MouseAxisJogVm? BAxis { get => baxis_; set => this.RaiseAndSetIfChanged(ref baxis_, value); }

      public override void AssignProxy(MouseAxisJogVm proxy)
      {
         if (proxy == null)
         {
            throw new ArgumentNullException(nameof(proxy));
         }

         // Matching is exact and case-sensitive; C and any letter without a slot are skipped
         // without error. Assigning a second proxy with the same letter replaces the first.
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
            case "A":
               AAxis = proxy;
               break;
            case "W":
               WAxis = proxy;
               break;
         }
      }

      public override void RemoveProxy(MouseAxisJogVm proxy)
      {
         // Checks X, Y, Z, B, A and W in turn and empties only the first slot holding the proxy;
         // if no slot holds it, nothing changes.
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
         else if (AAxis == proxy)
         {
            AAxis = null;
         }
         else if (WAxis == proxy)
         {
            WAxis = null;
         }
      }
   }
}
