using System;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Workspace;

namespace Solsarel.Core.Files.MultiDocument
{
    /// <summary>
    /// The open documents of one type. An added document becomes the active one; when the active
    /// one is removed the last remaining one (or none) becomes active. The title is the active
    /// document's file name.
    /// </summary>
    public class MultiDocumentWorkspace<T> : ReactiveObject, IWorkspace<T> where T : class, IFileSerializableObject
    {
        private readonly SourceList<T> documents_ = new SourceList<T>();
        private readonly ObservableAsPropertyHelper<bool> activeDocumentUnsaved_;
        private T activeDocument_;

        public MultiDocumentWorkspace(ISchedulerProvider schedulerProvider)
        {
            if (schedulerProvider == null) { throw new ArgumentNullException(nameof(schedulerProvider)); }

            ActiveDocumentUnsavedObs = this.WhenAnyValue(x => x.ActiveDocument)
                .Select(UnsavedChangesFlag.Observe)
                .Switch()
                .DistinctUntilChanged()
                .Replay(1)
                .RefCount();
            activeDocumentUnsaved_ = ActiveDocumentUnsavedObs.ToProperty(this, x => x.ActiveDocumentUnsaved, scheduler: schedulerProvider.Immediate);
        }

        public IObservableList<T> Documents => documents_;

        public T ActiveDocument
        {
            get => activeDocument_;
            set
            {
                this.RaiseAndSetIfChanged(ref activeDocument_, value);
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        public bool ActiveDocumentUnsaved => activeDocumentUnsaved_.Value;

        public IObservable<bool> ActiveDocumentUnsavedObs { get; }

        public string Title => string.IsNullOrEmpty(ActiveDocument?.Path) ? string.Empty : System.IO.Path.GetFileName(ActiveDocument.Path);

        public void Add(T document)
        {
            if (document == null) { throw new ArgumentNullException(nameof(document)); }
            if (!documents_.Items.Contains(document))
            {
                documents_.Add(document);
            }

            ActiveDocument = document;
        }

        public bool Remove(T document)
        {
            if (document == null || !documents_.Remove(document)) { return false; }
            if (ReferenceEquals(ActiveDocument, document))
            {
                ActiveDocument = documents_.Items.LastOrDefault();
            }

            return true;
        }

        /// <summary>
        /// The open document stored at the path, compared as full paths.
        /// </summary>
        public T FindByPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) { return null; }
            var full = System.IO.Path.GetFullPath(path);
            return documents_.Items.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Path) &&
                                                         string.Equals(System.IO.Path.GetFullPath(x.Path), full, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Raised after the active document's title may have changed (saved under a new path).
        /// </summary>
        internal void RefreshTitle()
        {
            this.RaisePropertyChanged(nameof(Title));
        }
    }
}
