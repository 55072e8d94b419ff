/*
 * Keeps a name-keyed observable cache of services found by a DNS-SD resolver, refreshed from a
 * shared tick stream while the manager is started. The constructor picks the first up IPv4 address
 * that the settings accept, and it picks again whenever the platform reports an address change.
 * Start subscribes to the filtered ticks and creates the cancellation source, and Stop undoes
 * both. Each refresh is skipped if one is still running. A refresh clears the cache when there is
 * no usable address or no result, and otherwise reconciles the cache so only changed entries are
 * written. Separately, a small gate reports whether any diagnostic session lease is still open.
 */
using DynamicData;
using Bellefen.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Bellefen.Service
{
    /// <summary>
    /// Counts open leases. Enabled is true while at least one lease from Enter has not been
    /// disposed.
    /// </summary>
    internal sealed class DiagnosticSessionGate
    {
        private int sessionCount_;

        public bool Enabled => Volatile.Read(ref sessionCount_) > 0;

        public IDisposable Enter()
        {
            Interlocked.Increment(ref sessionCount_);
            return new DiagnosticSessionLease(() => Interlocked.Decrement(ref sessionCount_));
        }
    }

    internal sealed class DiagnosticSessionLease : IDisposable
    {
        private Action dispose_;

        public DiagnosticSessionLease(Action dispose)
        {
            dispose_ = dispose ?? throw new ArgumentNullException(nameof(dispose));
        }

        public void Dispose()
        {
            // Exchange hands the action to only the first caller, so repeated or concurrent
            // Dispose calls decrement the count once.
            Interlocked.Exchange(ref dispose_, null)?.Invoke();
        }
    }

    public class ServiceDiscoveryManager : IDisposable, IServiceDiscoveryManager
    {
        private IDisposable dnsTimerSub_;
        private IDisposable networkAdapterSub_;
        private readonly IObservable<long> dnsTimer_;
        private readonly SourceCache<ServiceDescriptor, string> serviceCache_;
        private readonly ServiceDiscoverySettings settings_;
        private readonly DirectedDnsSdResolver resolver_;
        /// <summary>
        /// A single permit, so at most one refresh runs at a time.
        /// </summary>
        private readonly SemaphoreSlim refreshGate_ = new SemaphoreSlim(1, 1);
        private CancellationTokenSource cancellation_;
        private IPAddress localAddress_;

        public IObservableCache<ServiceDescriptor, string> BroadcastServices => serviceCache_.AsObservableCache();

        public ServiceDiscoveryManager(ServiceDiscoverySettings settings, IObservable<long> tickTimer, int refreshintervalseconds = 5)
        {
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));
            resolver_ = new DirectedDnsSdResolver(settings_);
            // Entries are keyed by Name. If two descriptors share a name, the later AddOrUpdate in
            // a batch replaces the earlier one.
            serviceCache_ = new SourceCache<ServiceDescriptor, string>(descriptor => descriptor.Name);
            if (refreshintervalseconds < 1)
                throw new ArgumentOutOfRangeException(nameof(refreshintervalseconds), refreshintervalseconds,
                    "DNS refresh interval must be an integer number of seconds greater than or equal to one");
            if (tickTimer == null) throw new ArgumentNullException(nameof(tickTimer));
            // Passes only ticks divisible by the interval. With 5, ticks 0, 5 and 10 trigger a
            // refresh and 1 through 4 are ignored.
            dnsTimer_ = tickTimer.Where(tick => tick % refreshintervalseconds == 0);

            // Sets the address now, because the change subscription below only fires on later
            // changes.
            UpdateNetworkAdapter();
            networkAdapterSub_ = Observable.FromEventPattern<NetworkAddressChangedEventHandler, EventArgs>(
                    handler => NetworkChange.NetworkAddressChanged += handler,
                    handler => NetworkChange.NetworkAddressChanged -= handler)
                .Subscribe(_ => UpdateNetworkAdapter());
        }

    public void Start()
        {
            // Calling Start again while running does nothing, so no second subscription or
            // cancellation source is created.
            if (dnsTimerSub_ != null) return;

            cancellation_ = new CancellationTokenSource();
            dnsTimerSub_ = dnsTimer_.Subscribe(_ =>
            {
                RefreshServices();
            });
        }

        public void Stop()
        {
            if (dnsTimerSub_ == null) return;

            dnsTimerSub_.Dispose();
            dnsTimerSub_ = null;
            // Cancelling after unsubscribing stops new ticks first, then signals any resolve that
            // is still in flight.
            cancellation_.Cancel();
            cancellation_.Dispose();
            cancellation_ = null;
        }
    public void Dispose()
        {
            Stop();
            networkAdapterSub_.Dispose();
        }

        /// <summary>
        /// WaitAsync(0) fails at once when a refresh holds the gate, so overlapping ticks are
        /// dropped rather than queued.
        /// </summary>
        private async void RefreshServices()
        {
            if (!await refreshGate_.WaitAsync(0).ConfigureAwait(false))
                return;

            try
            {
            // Copies the shared fields into locals so a concurrent Stop or address change cannot
            // swap them partway through this run.
            var cancellation = cancellation_;
            var localAddress = localAddress_;
            if (cancellation == null || cancellation.IsCancellationRequested)
                return;

                if (localAddress == null)
                {
                    serviceCache_.Clear();
                    return;
                }

            IReadOnlyList<ServiceDescriptor> descriptors;
            try
            {
                descriptors = await resolver_.ResolveAsync(localAddress, cancellation.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch
            {
                return;
            }

                // An empty result clears every entry instead of going through reconciliation.
                if (descriptors.Count == 0)
                {
                    serviceCache_.Clear();
                    return;
                }

                UpdateCache(descriptors);
            }
            finally
            {
                // Released in finally, so every early return above still frees the gate for the
                // next tick.
                refreshGate_.Release();
            }
        }

        private void UpdateCache(IReadOnlyList<ServiceDescriptor> descriptors)
        {
            // Works out the stale names before Edit. Removals and updates are then applied inside
            // one Edit call.
            var descriptorNames = new HashSet<string>(descriptors.Select(descriptor => descriptor.Name));
            var remove = serviceCache_.Keys.Where(name => !descriptorNames.Contains(name)).ToList();
            serviceCache_.Edit(cache =>
            {
                cache.Remove(remove);
                foreach (var descriptor in descriptors)
                {
                    var existing = cache.Lookup(descriptor.Name);
                    // Only new or changed descriptors are written, so cache subscribers see no
                    // update for unchanged services.
                    if (!existing.HasValue || !Equivalent(existing.Value, descriptor))
                        cache.AddOrUpdate(descriptor);
                }
            });
        }

        /// <summary>
        /// Field-by-field comparison using ==, covering the nine properties that decide whether a
        /// cached entry must be replaced.
        /// </summary>
        private static bool Equivalent(ServiceDescriptor left, ServiceDescriptor right)
        {
            return left.Hostname == right.Hostname
                && left.IPAddress == right.IPAddress
                && left.HostUuid == right.HostUuid
                && left.Type == right.Type
                && left.Name == right.Name
                && left.Uuid == right.Uuid
                && left.Uri == right.Uri
                && left.ResolvedUri == right.ResolvedUri
                && left.Port == right.Port;
        }

        private void UpdateNetworkAdapter()
        {
            // Scans adapters that are up and their IPv4 addresses in enumeration order, keeping
            // the first one the settings accept, or null if none match.
            localAddress_ = NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up)
                .SelectMany(GetIpv4Addresses)
                .FirstOrDefault(settings_.IPInNetwork);
        }

        private static IEnumerable<IPAddress> GetIpv4Addresses(NetworkInterface adapter)
        {
            try
            {
                return adapter.GetIPProperties().UnicastAddresses
                    .Select(address => address.Address)
                    .Where(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    .ToList();
            }
            catch (NetworkInformationException)
            {
                // An adapter whose properties cannot be read contributes no addresses, so the scan
                // of the other adapters still continues.
                return Array.Empty<IPAddress>();
            }
        }
    }
}
