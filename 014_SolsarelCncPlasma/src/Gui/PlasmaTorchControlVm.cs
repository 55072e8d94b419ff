/*
 * Builds a torch control menu group with two output toggles, for dry run and force torch on, and
 * two input indicators, for torch on and arc OK, all bound to the torch controller's pins. The
 * group is wrapped in a MenuGroupVm for the tools context. While active, the view model follows
 * the controller's duty cycle stream and turns each update into a percentage string.
 */
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Cnc.Plasma;
using Solsarel.Core.Factory;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Plasma.Gui
{
  public class PlasmaTorchControlVm : VmBase
  {
    #region Private Member Data

    private readonly IPlasmaTorchController torchController_;
    private string dutyCycleText_;

    #endregion

    #region Properties

    public MenuGroupVm TorchMenuVm { get; private set; }

    public string DutyCycleTitle => Translator.Translate("Duty Cycle (10 minutes)");
    /// <summary>
    /// Read straight from the controller on each access. With no backing field, a view refreshes it
    /// only when PropertyChanged is raised for it in the activation block.
    /// </summary>
    public double DutyCycle => torchController_.DutyCycle;

    public string DutyCycleText 
    { 
      get => dutyCycleText_;
      private set => this.RaiseAndSetIfChanged(ref dutyCycleText_, value);
    }
    #endregion

    #region Construction and Destruction

    public PlasmaTorchControlVm(ISchedulerProvider schedulerProvider,
                                ITranslationProvider translator,
                                IPlasmaTorchController torchController,
                                IFactory<MenuEntryVmBase, MenuVmFactoryArgs> menuVmFactory) :
    base(schedulerProvider,
         translator)
    {
      torchController_ = torchController ?? throw new ArgumentNullException(nameof(torchController));

      Title = Translator.Translate("Torch Control");

      // The menu entry titles below are plain strings, unlike Title and DutyCycleTitle, which are
      // translated.
      var plasmaCutMenuGroup = new MenuGroup("thcControl");

      var torchMenuEntry = new BitOutputMenuEntry(SchedulerProvider, torchController_.DryRun)
      {
        Title = "Dry Run",
        TrueIconKey = "FlashOff",
        FalseIconKey = "Flash",
      };
      plasmaCutMenuGroup.AddMenuItem(torchMenuEntry);

      var thcEnabledMenuEntry = new BitOutputMenuEntry(SchedulerProvider, torchController_.ForceTorchOn)
      {
        Title = "Force Torch On",
        TrueIconKey = "Flash",
        FalseIconKey = "FlashOutline",
      };
      plasmaCutMenuGroup.AddMenuItem(thcEnabledMenuEntry);

      var thcTorchOnMenuEntry = new BitInputMenuEntry(SchedulerProvider, torchController_.TorchOn)
      {
        Title = "Torch On",
      };
      plasmaCutMenuGroup.AddMenuItem(thcTorchOnMenuEntry);

      var thcArcOkayMenuEntry = new BitInputMenuEntry(SchedulerProvider, torchController_.ArcOk)
      {
        Title = "Arc OK",
      };
      plasmaCutMenuGroup.AddMenuItem(thcArcOkayMenuEntry);

      TorchMenuVm = new MenuGroupVm(schedulerProvider, translator, plasmaCutMenuGroup, menuVmFactory, null, MenuPresentationContext.Tools);

      this.WhenActivated(disposables =>
      {
        torchController_.DutyCycleObs.
                        ObserveOn(SchedulerProvider.Dispatcher).
                        Subscribe(_ =>
                        {
                          this.RaisePropertyChanged(nameof(DutyCycle));
                          DutyCycleText = (DutyCycle / 100.0).ToString("P0");
                        }).
                        DisposeWith(disposables);
      });
    }

    #endregion
  }

}
