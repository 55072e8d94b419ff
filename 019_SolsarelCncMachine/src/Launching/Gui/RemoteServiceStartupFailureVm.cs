/*
 * Copies a remote service startup failure into read-only view properties. It exposes the
 * user-facing message, a per-service status list and optional details text.
 */
using System.Collections.ObjectModel;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public sealed class RemoteServiceStartupFailureVm : VmBase
    {
        public string Message { get; }

        public ObservableCollection<RemoteServiceStartupStatus> Services { get; }

        public string StartupDetails { get; }

        /// <summary>
        /// True only when Details has visible characters, so a whitespace-only string is treated as
        /// having no details.
        /// </summary>
        public bool HasStartupDetails => !string.IsNullOrWhiteSpace(StartupDetails);

        public RemoteServiceStartupFailureVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            RemoteServiceStartupException failure)
            : base(schedulerProvider, translator)
        {
            if (failure == null)
            {
                throw new System.ArgumentNullException(nameof(failure));
            }

            Message = failure.UserMessage;
            // The services are copied into a new collection, so later changes to the exception's
            // list do not reach the view.
            Services = new ObservableCollection<RemoteServiceStartupStatus>(failure.Services);
            StartupDetails = failure.Details;
        }
    }
}
