using ReactiveUI;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// Holds an immutable object together with the file it belongs to; editing replaces the
    /// object as a whole. Serializing the wrapper writes the object itself.
    /// </summary>
    public class FileSerializableImmutable<T> : ReactiveObject, IImmutableSerialized where T : class
    {
        private T value_;
        private string path_;

        public FileSerializableImmutable(T value)
        {
            value_ = value;
        }

        public T Immutable
        {
            get => value_;
            set => this.RaiseAndSetIfChanged(ref value_, value);
        }

        public string Path
        {
            get => path_;
            set => this.RaiseAndSetIfChanged(ref path_, value);
        }

        object IImmutableSerialized.ImmutableObject
        {
            get => Immutable;
            set => Immutable = (T)value;
        }
    }
}
