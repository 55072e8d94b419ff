using System;
using System.Reactive.Linq;
using Solsarel.Core.Command;

namespace Solsarel.Core.Files.MultiDocument
{
    /// <summary>
    /// Creates a default document with the factory and makes it the workspace's active document.
    /// It has no path until it is saved.
    /// </summary>
    public class MultiDocumentNewFileCommandHandler<T> : ICommandHandler<NewFileCommand<T>> where T : class, IFileSerializableObject
    {
        private readonly MultiDocumentWorkspace<T> workspace_;
        private readonly IFileSerializableObjectFactory<T> factory_;

        public MultiDocumentNewFileCommandHandler(MultiDocumentWorkspace<T> workspace, IFileSerializableObjectFactory<T> factory)
        {
            workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
            factory_ = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public bool Enabled => true;

        public IObservable<bool> EnabledObs => Observable.Return(true);

        public void Execute(NewFileCommand<T> command)
        {
            var document = factory_.CreateDefault();
            if (document == null) { return; }
            document.Path = null;
            workspace_.Add(document);
        }
    }
}
