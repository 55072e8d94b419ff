/*
 * Puts add, delete, copy and paste commands on top of the repository view model. Copy serializes
 * the models behind the selected editing view models to the clipboard as a JSON list. Paste
 * deserializes that list and hands each item to the repository through AddCopy. Delete and copy
 * share one enabled observable that follows selection changes. Paste is enabled only while the
 * current clipboard text parses to a non-empty list of T.
 */
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using Solsarel.Core.Unique;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class UniqueEntityEntryVm<T> : UniqueEntityRepositoryVm<T>, IUniqueEntityEntryVm where T : IUniqueEntity<T>, IPlasmaTechEntity, new()
    {
        #region Private Fields
        /// <summary>
        /// Emits true when SelectedVms is non-null and non-empty and a model is assigned, including
        /// an initial value, and delivers results on the dispatcher. It re-evaluates only when
        /// SelectedVms is raised, so a model assigned later is not seen until the selection is set
        /// again.
        /// </summary>
        private readonly IObservable<bool> selectionRequiredCommandsEnabled_;
        #endregion
        #region Commands
        public ReactiveCommand<Unit, Unit> AddNew { get; }
        public ReactiveCommand<Unit, Unit> DeleteSelected { get; }
        public ReactiveCommand<Unit, Unit> CopySelected { get; }
        public ReactiveCommand<Unit, Unit> Paste { get; }

        #endregion
        #region Constructors
        /// <summary>
        /// Commands are built in the constructor, before any model is assigned. AddNew, defined
        /// next, is enabled whenever Model is non-null, and it asks the model to add a default
        /// entity.
        /// </summary>
        public UniqueEntityEntryVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            // setup selection required commands enabled property shared observable
            selectionRequiredCommandsEnabled_ =
                this.WhenPropertyChanged(x => x.SelectedVms, true)
                .Select(_ => SelectedVms != null && SelectedVms.Count > 0 && Model != null)
                .ObserveOn(SchedulerProvider.Dispatcher);

            // init commands
            AddNew = ReactiveCommand.Create(
                () => { Model.AddUniqueDefault(); },
                this.WhenAnyValue(x => x.Model)
                .Select(model => model != null)
                .ObserveOn(SchedulerProvider.Dispatcher));

            // Selected items that are not PlasmaTechEditableVmBase<T> are skipped. Any
            // serialization or clipboard exception is swallowed, so a failed copy raises no error.
            CopySelected = ReactiveCommand.Create(() =>
            {
                try
                {
                    if (SelectedVms != null && SelectedVms.Count > 0)
                    {
                        var list = new List<T>();
                        foreach (var selectedObj in SelectedVms)
                        {
                            if (selectedObj is PlasmaTechEditableVmBase<T> selected)
                            {
                                list.Add(selected.Model);
                            }
                        }
                        // For example, two selected entities become a JSON array of two objects,
                        // which is the List<T> shape that Paste deserializes.
                        var json = JsonConvert.SerializeObject(list);
                        Clipboard.SetClipboardText(json);
                    }
                }
                catch { }
            },
            selectionRequiredCommandsEnabled_);

            // Walks the selection from the last index down. If removals shrink SelectedVms during
            // the loop, the indices still to be visited stay valid.
            DeleteSelected = ReactiveCommand.Create(() =>
            {
                if (SelectedVms != null && SelectedVms.Count > 0)
                {
                    for (int i = SelectedVms.Count - 1; i >= 0; i--)
                    {
                        if (SelectedVms[i] is PlasmaTechEditableVmBase<T> ent)
                        {
                            Model.Remove(ent.Model);
                        }
                    }
                }
            },
            selectionRequiredCommandsEnabled_);

            // Returns early on empty clipboard text or when no model is assigned. Each item is
            // added through AddCopy, not added as-is. Text that fails to parse throws inside the
            // try and is swallowed.
            Paste = ReactiveCommand.Create(() =>
            {
                try
                {
                    var jsonClip = Clipboard.ClipboardText;
                    if (string.IsNullOrEmpty(jsonClip) || Model == null) return;
                    var items = JsonConvert.DeserializeObject<List<T>>(jsonClip);
                    if (items != null && items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            Model.AddCopy(item);
                        }
                    }
                }
                catch { }
            },
              Clipboard.ClipboardTextObs
               .Select(txt => {
                   // Enablement parses the whole clipboard text on every clipboard change. Model
                   // is checked only at that moment, so assigning a model later does not enable
                   // paste until the clipboard text changes again.
                   if (string.IsNullOrEmpty(txt) || Model == null) return false;
                   try {
                       var items = JsonConvert.DeserializeObject<List<T>>(txt);
                       if (items != null && items.Count > 0) return true;
                   } catch { }
                   return false;
               }));
        }
        #endregion
        /// <summary>
        /// Maps the interface's Title explicitly onto the inherited Title.
        /// </summary>
        string IUniqueEntityRepositoryVm.Title => Title;
    }
}
