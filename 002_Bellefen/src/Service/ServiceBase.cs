/*
 * Common base for services. It holds the name, the required flag, a change-notifying Ready flag
 * that only subclasses can set, and the list of channel diagnostics a subclass registers.
 * BeginDetailedDiagnostics starts a detailed session on every registered channel and returns one
 * lease that ends them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellefen.Core;
using Bellefen.Service.Channels;

namespace Bellefen.Service
{
    public class ServiceBase : NotifierBase, IService, ICommunicationDiagnosticsProvider, IDetailedDiagnosticsProvider
    {
        #region Properties

        private bool ready_;
        public bool Ready
        {
            get { return ready_; }
            protected set
            {
                RaiseAndSetIfChanged(ref ready_, value);
            }
        }

        public bool Required { get; }

        public string Name { get; }

        /// <summary>
        /// This starts as an empty read-only list, so readers never see null even before
        /// SetCommunicationChannels runs.
        /// </summary>
        private IReadOnlyList<CommunicationChannelDiagnostics> communicationChannels_ = new List<CommunicationChannelDiagnostics>().AsReadOnly();
        public IReadOnlyList<CommunicationChannelDiagnostics> CommunicationChannels
        {
            get
            {
                return communicationChannels_;
            }
        }

        #endregion


        public ServiceBase(string name, bool required)
        {
            Name = name;
            Required = required;
        }

        /// <summary>
        /// Copies the arguments into a new read-only list that replaces the old one; a null array
        /// gives an empty list. Sessions from BeginDetailedDiagnostics cover only the channels
        /// listed at the moment it is called.
        /// </summary>
        protected void SetCommunicationChannels(params CommunicationChannelDiagnostics[] channels)
        {
            communicationChannels_ =
                new List<CommunicationChannelDiagnostics>(channels ?? new CommunicationChannelDiagnostics[0])
                .AsReadOnly();
        }

        #region IDetailedDiagnosticsProvider

        /// <summary>
        /// Opens one session per channel up front, in list order. Disposing the returned lease
        /// disposes each of them in that same order.
        /// </summary>
        public virtual IDisposable BeginDetailedDiagnostics()
        {
            List<IDisposable> sessions = new List<IDisposable>(communicationChannels_.Count);
            foreach (var channel in communicationChannels_)
            {
                sessions.Add(channel.BeginDetailedDiagnostics());
            }

            DiagnosticSessionLease sessionLease = new DiagnosticSessionLease(() => {
                foreach (var session in sessions)
                {
                    session.Dispose();
                }
            });

            return sessionLease;
        }

        #endregion
    }
}
