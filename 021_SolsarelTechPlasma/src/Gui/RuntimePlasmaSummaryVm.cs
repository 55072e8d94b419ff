using Solsarel.Core.Gui;
using Solsarel.Tech.Plasma.Gui.Selection;
using Solsarel.Core.Reactive;
using System.Reactive.Linq;
using Solsarel.Core.Translation;

namespace Solsarel.Tech.Plasma.Gui
{
   /// <summary>
   /// Represents a "runtime plasma memory unit" in the GUI.
   /// </summary>
   public class RuntimePlasmaSummaryVm : VmBase
   {
      /// <summary>
      /// Shows which things are cut with how much plasma
      /// </summary>
      public MultiPlasmaCutSettingSummaryVm SummaryVm { get; }
      /// <summary>
      /// Ctor
      /// </summary>
      public RuntimePlasmaSummaryVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator) : base(schedulerProvider,translator)
      {

      }
   }
}
