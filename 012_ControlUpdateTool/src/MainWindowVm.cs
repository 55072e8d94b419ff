/*
 * View model for the main window. It copies the supplied tabs and translates the title, and while
 * it is activated it mirrors two incoming streams onto the dispatcher thread. Each log message is
 * translated and appended to a read-only collection, and LogIndex then points at the last entry.
 * Each action message replaces ActionMessage. Selecting a tab also raises a change of SelectedVm,
 * which exposes that tab's own view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

using DynamicData;

namespace ControlUpdateTool {


public class MainWindowVm : VmBase
{
  /// <summary>
  /// Filled once in the constructor, so later changes to the passed sequence are not seen.
  /// </summary>
  private readonly List<TabVm> tabs_ = new List<TabVm>();
  private readonly IObservable<string> actionMessageObs_;
  private readonly IObservableList<string> logMessageObs_;

  private bool updateSuccessful_;
  private string actionMessage_;
  private int logIndex_;
  private ReadOnlyObservableCollection<string> logMessagesRo_;
  private TabVm selectedTabVm_;
  private bool showLog_;


  public MainWindowVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
    IObservable<string> actionMessageObs, IObservableList<string> logMessageObs, IEnumerable<TabVm> tabVms) :
    base(schedulerProvider, translator)
  {
    actionMessageObs_ = actionMessageObs ?? throw new ArgumentNullException("actionMessageObs");
    logMessageObs_ = logMessageObs ?? throw new ArgumentNullException("logMessageObs");

    // A null tab sequence is allowed and gives an empty tab list, unlike the two null-checked
    // streams.
    if (tabVms != null)
    {
      foreach (TabVm tabVm in tabVms)
      {
        tabs_.Add(tabVm);
      }
    }

    Title = Translator.Translate("Control Update Tool");

    this.WhenActivated(disposables =>
    {
      // Bind assigns logMessagesRo_ only here, so LogMessages is null until the first activation.
      logMessageObs_.Connect()
        .Transform(x => Translator.Translate(x))
        .ObserveOn(SchedulerProvider.Dispatcher)
        .Bind(out logMessagesRo_)
        .Subscribe(_ =>
        {
          if (logMessagesRo_ != null)
          {
            // Keeps the index on the newest entry. For example, after a third message Count is 3
            // and LogIndex becomes 2.
            LogIndex = logMessagesRo_.Count - 1;
          }
        })
        .DisposeWith(disposables);

      // Observed on the dispatcher so that ActionMessage changes, and the bound text, happen on
      // the UI thread.
      actionMessageObs_
        .ObserveOn(SchedulerProvider.Dispatcher)
        .Subscribe(msg => ActionMessage = msg)
        .DisposeWith(disposables);
    });
  }


  public bool UpdateSuccessful
  {
    get => updateSuccessful_;
    set => this.RaiseAndSetIfChanged(ref updateSuccessful_, value);
  }


  public string ActionMessage
  {
    get => actionMessage_;
    private set => this.RaiseAndSetIfChanged(ref actionMessage_, value);
  }


  public int LogIndex
  {
    get => logIndex_;
    private set => this.RaiseAndSetIfChanged(ref logIndex_, value);
  }


  public ReadOnlyObservableCollection<string> LogMessages
  {
    get => logMessagesRo_;
  }


  public TabVm SelectedTabVm
  {
    get => selectedTabVm_;
    set
    {
      this.RaiseAndSetIfChanged(ref selectedTabVm_, value);
      // SelectedVm is computed from the selected tab, so its change has to be raised by hand here.
      this.RaisePropertyChanged(nameof(SelectedVm));
    }
  }


  public VmBase SelectedVm
  {
    get => selectedTabVm_?.ViewModel;
  }


  public ReadOnlyCollection<TabVm> Tabs
  {
    // Returns a read-only wrapper over the list, so callers cannot add or remove tabs.
    get => tabs_.AsReadOnly();
  }


  public string ShowLogTitle
  {
    get => Translator.Translate("Show Log");
  }


  public bool ShowLog
  {
    get => showLog_;
    set => this.RaiseAndSetIfChanged(ref showLog_, value);
  }
}


}
