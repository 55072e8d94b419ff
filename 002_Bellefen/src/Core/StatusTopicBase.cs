/*
 * Shared base for status topics: it supplies a Type name, empty unless overridden, and a Ready
 * flag set through NotifierBase's RaiseAndSetIfChanged.
 */
namespace Bellefen.Core
{
    public abstract class StatusTopicBase : NotifierBase, IStatusTopic
    {
        public virtual string Type => string.Empty;
        private bool ready_;
        public bool Ready { get => ready_; set => RaiseAndSetIfChanged(ref ready_, value); }
    }
}
