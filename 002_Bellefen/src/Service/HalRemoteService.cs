/*
 * Keeps a local set of HAL components in step with a remote HAL over two channels. A subscriber
 * channel receives component and pin updates, and a dealer channel sends bind and set-pin commands
 * and receives their replies. A channel is opened when a service of its type is added to the
 * instance's service list, or on a timeout tick while that channel is Failed or TimedOut; each
 * successful open of the command channel sends a bind for every component. Messages from both
 * channels take the same path: component data first refreshes the handle-to-pin map, then pin data
 * is applied by handle. Output and IO pins whose remote value disagrees, or whose local value
 * changes, go on a lock-guarded change list that a 100 ms timer resends until the remote side
 * confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using Bellefen.Service.Channels;
using NetMQ;
using HalParamDirection = Bellefen.Core.HalParamDirection;
using HalPinDirection = Bellefen.Core.HalPinDirection;
using Pb = Bellefen.ProtocolBuffers;

namespace Bellefen.Service
{
    public class HalRemoteService : ServiceBase, IHalRemoteService
    {
        /// <summary>
        /// Service type strings compared with ServiceDescriptor.Type to decide which discovered
        /// service feeds which channel.
        /// </summary>
        private const string HALR_COMP_TYPE = "halrcomp";
        private const string HALR_CMD_TYPE = "halrcmd";
        /// <summary>
        /// Passed to both channels, together with the shared tick stream, as their timeout
        /// interval.
        /// </summary>
        private const int HAL_TIMEOUT_INTERVAL = 5;

        /// <summary>
        /// Last Open result of the update channel; Ready is recomputed as this AND commandReady_.
        /// </summary>
        private bool receiveReady_;
        private bool commandReady_;
        private bool disposed_;
        private readonly IDisposable cleanup_;
        private readonly DealerChannel halrcmdChannel_;
        private readonly SubscriberChannel halrcompChannel_;
        private readonly BellefenInstance mtinstance_;
        /// <summary>
        /// Resend timer for pinChangeList_; null while stopped, and only created or disposed under
        /// pinChangeLock_.
        /// </summary>
        private IDisposable pinSyncTimer_;

        /// <summary>
        /// Keyed by component name, which is also the topic each component is subscribed under.
        /// </summary>
        private readonly SourceCache<HalComponent, string> components_;
        public IObservableCache<HalComponent, string> Components => components_.AsObservableCache();
        /// <summary>
        /// Serializes pinChangeList_ and pinSyncTimer_ between channel event handlers and the
        /// interval timer's ticks.
        /// </summary>
        private readonly object pinChangeLock_ = new object();
        /// <summary>
        /// Pins whose set command has been sent but whose remote value has not yet matched.
        /// </summary>
        private readonly List<HalPin> pinChangeList_ = new List<HalPin>();
        /// <summary>
        /// Remote pin handle to wrapped local pin; keys change whenever a component message reports
        /// new handles.
        /// </summary>
        private readonly Dictionary<uint, HalPinMapWrapper> pinMap_ = new Dictionary<uint, HalPinMapWrapper>();

        public HalRemoteService(string name, bool required,
            IEnumerable<HalComponent> components,
            IObservable<long> timeoutTickStream,
            NetMQPoller poller,
            BellefenInstance mtinstance)
            : base(name, required)
        {
            // A null instance throws here, while a null component list is allowed and just leaves
            // the cache empty.
            mtinstance_ = mtinstance ?? throw new ArgumentNullException(nameof(mtinstance));

            this.components_ = new SourceCache<HalComponent, string>(x => x.Name);

            this.halrcmdChannel_ = new DealerChannel(poller, 2, timeoutTickStream, HAL_TIMEOUT_INTERVAL, "hal-command");
            // Starts with no topics; each component name is added as a topic below.
            this.halrcompChannel_ = new SubscriberChannel(new List<string>(), poller, 2, timeoutTickStream, HAL_TIMEOUT_INTERVAL, "hal-update");

            this.SetCommunicationChannels(this.halrcmdChannel_.Diagnostics, this.halrcompChannel_.Diagnostics);

            if (components != null)
            {
                foreach (var c in components)
                {
                    this.components_.AddOrUpdate(c);
                    // Every initial component's name becomes a subscription topic on the update
                    // channel.
                    this.halrcompChannel_.AddTopic(c.Name);
                }
            }

            // The four channel subscriptions below, like the service-list and tick subscriptions,
            // are all disposed together through cleanup_.
            var halrCompTimeoutSub = Observable.FromEventPattern(
                    h => this.halrcompChannel_.TimedOut += h,
                    h => this.halrcompChannel_.TimedOut -= h)
                .Subscribe(_ => this.LostUpdateChannel());

            var halrCompReceiveSub = Observable.FromEventPattern<Container>(
                    h => this.halrcompChannel_.MessageReceived += h,
                    h => this.halrcompChannel_.MessageReceived -= h)
                .Subscribe(this.HalRComp_MessageReceived);

            var halrCmdTimeoutSub = Observable.FromEventPattern(
                    h => this.halrcmdChannel_.TimedOut += h,
                    h => this.halrcmdChannel_.TimedOut -= h)
                .Subscribe(_ => this.LostCommandChannel());

            var halrCmdReceiveSub = Observable.FromEventPattern<Container>(
                    h => this.halrcmdChannel_.MessageReceived += h,
                    h => this.halrcmdChannel_.MessageReceived -= h)
                .Subscribe(this.HalRCmd_MessageReceived);

            var serviceListSub = mtinstance.Services.Connect()
                .Subscribe(this.ServiceList_Changed);

            // Runs on every timeout tick and retries only channels in Failed or TimedOut state;
            // channels in any other state are left alone.
            var intervalSub = timeoutTickStream.Subscribe(_ =>
            {
                // Attempt to find a new halrcomp if we don't have one
                if (this.halrcompChannel_ != null)
                {
                    if (this.halrcompChannel_.State == ChannelState.Failed ||
                        this.halrcompChannel_.State == ChannelState.TimedOut)
                    {
                        // Uses the first listed service of the update type; if none is listed,
                        // receiveReady_ keeps its previous value.
                        var halr = this.mtinstance_.Services.Items.FirstOrDefault(x => x.Type == HALR_COMP_TYPE);
                        if (halr != null)
                        {
                            this.receiveReady_ = this.halrcompChannel_.Open(halr.ResolvedUri);
                        }

                        this.Ready = this.receiveReady_ && this.commandReady_;
                    }
                }

                // Attempt to find a new halrcmd if we don't have one
                if (this.halrcmdChannel_ != null)
                {
                    if (this.halrcmdChannel_.State == ChannelState.Failed ||
                        this.halrcmdChannel_.State == ChannelState.TimedOut)
                    {
                        var halr = this.mtinstance_.Services.Items.FirstOrDefault(x => x.Type == HALR_CMD_TYPE);
                        if (halr != null)
                        {
                            // The assignment stores the Open result and the bind is sent only when
                            // it returned true, so components are never bound over a channel that
                            // failed to open.
                            if (this.commandReady_ = this.halrcmdChannel_.Open(halr.ResolvedUri))
                            {
                                this.BindAllComponents();
                            }
                        }

                        this.Ready = this.receiveReady_ && this.commandReady_;
                    }
                }
            });


            // Channels themselves are not in this set; Dispose disposes them separately after it.
            this.cleanup_ = new CompositeDisposable
            {
                halrCompTimeoutSub,
                halrCompReceiveSub,

                halrCmdTimeoutSub,
                halrCmdReceiveSub,

                serviceListSub,
                intervalSub
            };
        }

        /// <summary>
        /// Marks all components unsynced, closes the update channel and clears readiness, so Ready
        /// stays false until a later open succeeds.
        /// </summary>
        private void LostUpdateChannel()
        {
            this.UnsyncComponents();

            this.halrcompChannel_.Close(true);

            this.receiveReady_ = false;
            this.Ready = false;
        }

        /// <summary>
        /// Same steps as LostUpdateChannel for the command channel; components stay unsynced until
        /// a new bind reply is processed.
        /// </summary>
        private void LostCommandChannel()
        {
            this.UnsyncComponents();

            this.halrcmdChannel_.Close(true);

            this.commandReady_ = false;
            this.Ready = false;
        }

        /// <summary>
        /// Finds each local pin's existing wrapper by reference with a linear scan of pinMap_. A
        /// pin whose handle changed is re-keyed with the same wrapper, so its change subscription
        /// survives; for example, a pin stored under 7 that now reports handle 12 is removed under
        /// 7 and added under 12. A pin with no wrapper yet gets a new one, unless its handle is
        /// still uint.MaxValue, which is treated as not present in the remote config and throws.
        /// </summary>
        private void UpdatePinMapFromComponent(HalComponent hc)
        {
            foreach (var compPin in hc.Pins.Items)
            {
                // On no match FirstOrDefault yields a default pair whose Value is null, which
                // selects the else branch.
                var kvp = pinMap_.FirstOrDefault(x => x.Value.Pin == compPin);

                if (kvp.Value != null)
                {
                    var pinwrap = kvp.Value;

                    // if the pin retains the same handle, skip the update
                    // otherwise remove it and add it back
                    if (kvp.Key != compPin.Handle)
                    {
                        this.pinMap_.Remove(kvp.Key);
                        // Dictionary.Add throws if a different pin already holds the new handle.
                        AddWrapperToDictionary(compPin.Handle, pinwrap);
                    }
                }
                else
                {
                    if (compPin.Handle == uint.MaxValue)
                    {
                        throw new Exception($"Remote pin {compPin.FullyQualifiedName} unable to bind. Does not exist in remote config.");
                    }
                    AddWrapperToDictionary(compPin.Handle, new HalPinMapWrapper(compPin));
                }
            }
        }

        /// <summary>
        /// Adds the wrapper and, for Out and IO pins only, forwards local value changes to
        /// EnlistPinSet. In pins are stored but never pushed to the remote side.
        /// </summary>
        private void AddWrapperToDictionary(uint key, HalPinMapWrapper pinwrap)
        {
            this.pinMap_.Add(key, pinwrap);

            // if out or IO, add the change subscription
            if (pinwrap.Pin.Direction == HalPinDirection.In)
            {
                return;
            }

            // A re-keyed wrapper already has its subscription, so it is not subscribed a second
            // time.
            if (pinwrap.ChangeSubscription == null)
            {
                pinwrap.ChangeSubscription = Observable.FromEventPattern(
                        h => pinwrap.Pin.ValueChanged += h,
                        h => pinwrap.Pin.ValueChanged -= h)
                    .Subscribe(args => this.EnlistPinSet(args?.Sender as HalPin));
            }
        }

        /// <summary>
        /// Applies component data only to components already in the cache; names not found there
        /// are skipped. After the pin map is refreshed, each non-In local pin is matched to the
        /// message's pin by its current handle and checked, then the component is marked synced.
        /// </summary>
        private void UpdateCompsFromMsg(Container msg)
        {
            if (msg.Comps != null)
            {
                for (int i = 0; i < msg.Comps.Count; i++)
                {
                    Component pbComp = msg.Comps[i];

                    var hcPre = this.components_.Lookup(pbComp.Name);
                    if (hcPre.HasValue)
                    {
                        var hc = hcPre.Value;
                        hc.UpdateFromPb(pbComp);

                        UpdatePinMapFromComponent(hc);

                        foreach (var lp in hc.Pins.Items)
                        {
                            // The lookup uses handles after UpdateFromPb and the map refresh, so
                            // it matches against the newly reported handles.
                            var pbpin = pbComp.Pins.FirstOrDefault(x => x.Handle == lp.Handle);
                            if (pbpin != null &&
                                lp.Direction != HalPinDirection.In)
                            {
                                this.ValidatePinState(lp, pbpin);
                            }
                        }
                        hc.Synced = true;
                    }
                }
            }
        }

        /// <summary>
        /// Applies each pin entry by handle. An unknown handle throws out of the message handler
        /// instead of being skipped, and In pins are updated but never checked against a pending
        /// set.
        /// </summary>
        private void UpdatePinsFromMsg(Container msg)
        {
            if (msg.Pins != null)
            {
                for (int i = 0; i < msg.Pins.Count; i++)
                {
                    if (!this.pinMap_.TryGetValue(msg.Pins[i].Handle, out var pinwrap))
                    {
                        // Throwing here -- this should be an error condition
                        throw new InvalidOperationException(
                            $"Remote HAL pin update referenced unknown handle {msg.Pins[i].Handle}. " +
                            "Component binding is out of sync with the remote HAL configuration.");
                    }

                    pinwrap.Pin.UpdateFromPb(msg.Pins[i]);
                    if (pinwrap.Pin.Direction != HalPinDirection.In)
                    {
                        this.ValidatePinState(pinwrap.Pin, msg.Pins[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Components are processed before pins so that handles re-keyed by a component update are
        /// already in pinMap_ when pin entries in the same message are looked up.
        /// </summary>
        private void HalRCmd_MessageReceived(EventPattern<Container> eh)
        {
            var msg = eh.EventArgs;
            this.UpdateCompsFromMsg(msg);
            this.UpdatePinsFromMsg(msg);
        }

        /// <summary>
        /// Identical to the command handler; update and reply messages share one processing path.
        /// </summary>
        private void HalRComp_MessageReceived(EventPattern<Container> eh)
        {
            var msg = eh.EventArgs;
            this.UpdateCompsFromMsg(msg);
            this.UpdatePinsFromMsg(msg);
        }

        /// <summary>
        /// Each component is unsynced before its bind is sent and becomes synced again only when
        /// UpdateCompsFromMsg processes a message naming it.
        /// </summary>
        private void BindAllComponents()
        {
            foreach (var hc in components_.Items)
            {
                hc.Synced = false;
                this.SendComponentBind(hc);
            }
        }

        /// <summary>
        /// Sends one bind message per component, built from that component's bind description.
        /// </summary>
        private void SendComponentBind(HalComponent hc)
        {
            var container = new Container
            {
                Type = ContainerType.MtHalrcommandBind
            };
            container.Comps.Add(hc.GetBindPbComponent());

            this.halrcmdChannel_.SendMessage(container.ProtoSerialize(), null);
        }

        /// <summary>
        /// Callers hold pinChangeLock_, so the timer is not recreated by CheckAndStartSyncTimer
        /// between the dispose and the null assignment.
        /// </summary>
        private void StopPinSyncTimer()
        {
            if (this.pinSyncTimer_ != null)
            {
                this.pinSyncTimer_.Dispose();
                this.pinSyncTimer_ = null;
            }
        }

        /// <summary>
        /// A matching remote value removes the pin from the change list and stops the timer once
        /// the list is empty; a mismatch enlists the pin, which sends a set at once if it was not
        /// already pending.
        /// </summary>
        private void ValidatePinState(HalPin pin, Pin pbpin)
        {
            if (pin.ValidatePinValue(pbpin))
            {
                // Got what we expected, so let's remove this from the force set list
                lock (this.pinChangeLock_)
                {
                    if (this.pinChangeList_.Contains(pin)) this.pinChangeList_.Remove(pin);

                    if (this.pinChangeList_.Count == 0)
                    {
                        // Turn off the sync timer if the list is empty
                        this.StopPinSyncTimer();
                    }
                }
            }
            else
            {
                // Value was wrong! add the value to the set list
                this.EnlistPinSet(pin);
            }
        }

        /// <summary>
        /// Starts the timer if needed before deciding. If the pin is already listed and the timer
        /// was already running, the next tick will resend it, so nothing is sent here. Otherwise
        /// the pin is listed once and one set is sent immediately; for example, the first change
        /// with no timer creates the timer, gets false back, lists the pin and sends.
        /// </summary>
        private void EnlistPinSet(HalPin p)
        {
            if (p == null)
            {
                return;
            }

            // If the pin is already enlisted and the sync timer was
            // already running, exit here
            bool started = this.CheckAndStartSyncTimer();
            if (pinChangeList_.Contains(p) && started)
            {
                return;
            }

            lock (this.pinChangeLock_)
            {
                if (!this.pinChangeList_.Contains(p)) this.pinChangeList_.Add(p);
                this.SendPinSet(p.GetPbOutputPinUpdate());
            }
        }

        /// <summary>
        /// Returns false when it just created the timer and true when one was already running.
        /// </summary>
        private bool CheckAndStartSyncTimer()
        {
            lock (this.pinChangeLock_)
            {
                // attempt to acquire a pin timer -- will only succeed if we lost it
                if (this.pinSyncTimer_ == null)
                {
                    // Ticks come from Rx's default scheduler rather than the channel event path,
                    // which is why PinSyncTick takes the same lock.
                    this.pinSyncTimer_ = Observable.Interval(TimeSpan.FromMilliseconds(100))
                        .Subscribe(this.PinSyncTick);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resends every listed pin each tick; the timer is stopped when the list is empty or the
        /// service is not Ready.
        /// </summary>
        private void PinSyncTick(long tick)
        {
            lock (this.pinChangeLock_)
            {
                if (this.pinChangeList_.Count == 0 || !this.Ready)
                {
                    this.StopPinSyncTimer();
                }

                foreach (var p in this.pinChangeList_)
                {
                    this.SendPinSet(p.GetPbOutputPinUpdate());
                }
            }
        }

        /// <summary>
        /// Sends one pin per message with a reply requested. Pins in the reply are handled by
        /// HalRCmd_MessageReceived, and ValidatePinState there removes confirmed pins from the
        /// change list.
        /// </summary>
        private void SendPinSet(Pin p)
        {
            var container = new Container
            {
                Type = ContainerType.MtHalrcommandSetPin,
                ReplyRequired = true
            };
            container.Pins.Add(p);

            this.halrcmdChannel_.SendMessage(container.ProtoSerialize(), null);
        }

        /// <summary>
        /// Clears Synced on every cached component without touching pin values or the pin map.
        /// </summary>
        private void UnsyncComponents()
        {
            foreach (var hc in this.components_.Items)
            {
                hc.Synced = false;
            }
        }

        /// <summary>
        /// Only Add and Remove changes are acted on: Add opens the matching channel (binding all
        /// components after a successful command open), and Remove is handled like a lost channel.
        /// Ready is recomputed after every change, including ones that are ignored.
        /// </summary>
        private void ServiceList_Changed(IChangeSet<ServiceDescriptor, string> changeset)
        {
            foreach (var change in changeset)
            {
                if (change.Reason == ChangeReason.Add)
                {
                    if (change.Current.Type == HALR_CMD_TYPE)
                    {
                        if (this.commandReady_ = this.halrcmdChannel_.Open(change.Current.ResolvedUri))
                        {
                            this.BindAllComponents();
                        }
                    }
                    else if (change.Current.Type == HALR_COMP_TYPE)
                    {
                        this.receiveReady_ = this.halrcompChannel_.Open(change.Current.ResolvedUri);
                    }
                }
                else if (change.Reason == ChangeReason.Remove)
                {
                    if (change.Current.Type == HALR_CMD_TYPE)
                    {
                        this.LostCommandChannel();
                    }
                    else if (change.Current.Type == HALR_COMP_TYPE)
                    {
                        this.LostUpdateChannel();
                    }
                }

                this.Ready = this.receiveReady_ && this.commandReady_;
            }
        }

        /// <summary>
        /// Suppresses finalization because all cleanup is done here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed_ flag makes repeated calls no-ops.
            if (!this.disposed_)
            {
                if (disposing)
                {
                    // dispose the things
                    this.cleanup_.Dispose();
                    this.halrcmdChannel_.Dispose();
                    this.halrcompChannel_.Dispose();

                    this.pinSyncTimer_?.Dispose();

                    // Only the wrappers' change subscriptions are disposed; the pins themselves
                    // are left to their owners.
                    foreach (var p in this.pinMap_)
                    {
                        p.Value.ChangeSubscription?.Dispose();
                    }
                }

                this.disposed_ = true;
            }
        }

        /// <summary>
        /// Keeps a pin and its change subscription together so both move as one when the pin's
        /// handle changes.
        /// </summary>
        private class HalPinMapWrapper
        {
            public HalPin Pin { get; }
            public IDisposable ChangeSubscription { get; set; }

            public HalPinMapWrapper(HalPin pin)
            {
                this.Pin = pin ?? throw new ArgumentNullException(nameof(pin));
            }
        }
    }

    /// <summary>
    /// Each mapper handles the listed values and sends everything else to its default branch; for
    /// example, Userland and any unlisted function type both map to the userland thread type, and
    /// back to Userland.
    /// </summary>
    internal static class HalEnumMaps
    {
        internal static HalFunctType MapToPbEnum(this HalFunctionType ft)
        {
            switch (ft)
            {
                case HalFunctionType.LegacyThread:
                    return HalFunctType.MtHalrcommandThreadLegacy;
                case HalFunctionType.XThread:
                    return HalFunctType.MtHalrcommandThreadXthread;
                default:
                    return HalFunctType.MtHalrcommandThreadUserland;
            }
        }

        internal static HalFunctionType MapFromPbEnum(this HalFunctType ft)
        {
            switch (ft)
            {
                case HalFunctType.MtHalrcommandThreadLegacy:
                    return HalFunctionType.LegacyThread;
                case HalFunctType.MtHalrcommandThreadXthread:
                    return HalFunctionType.XThread;
                default:
                    return HalFunctionType.Userland;
            }
        }

        internal static Pb.ValueType MapToPbEnum(this HalValueType vt)
        {
            switch (vt)
            {
                case HalValueType.Bit:
                    return Pb.ValueType.MtHalrcommandValueBit;
                case HalValueType.S32:
                    return Pb.ValueType.MtHalrcommandValueS32;
                case HalValueType.U32:
                    return Pb.ValueType.MtHalrcommandValueU32;
                default:
                    return Pb.ValueType.MtHalrcommandValueFloat;
            }
        }

        internal static HalValueType MapFromPbEnum(this Pb.ValueType vt)
        {
            switch (vt)
            {
                case Pb.ValueType.MtHalrcommandValueBit:
                    return HalValueType.Bit;
                case Pb.ValueType.MtHalrcommandValueS32:
                    return HalValueType.S32;
                case Pb.ValueType.MtHalrcommandValueU32:
                    return HalValueType.U32;
                default:
                    return HalValueType.Float;
            }
        }

        /// <summary>
        /// Anything other than ReadWrite maps to read-only, and the reverse mapping does the same.
        /// </summary>
        internal static Pb.HalParamDirection MapToPbEnum(this HalParamDirection pd)
        {
            return pd == HalParamDirection.ReadWrite
                ? Pb.HalParamDirection.MtHalrcommandParamRw
                : Pb.HalParamDirection.MtHalrcommandParamRo;
        }

        internal static HalParamDirection MapFromPbEnum(this Pb.HalParamDirection pd)
        {
            return pd == Pb.HalParamDirection.MtHalrcommandParamRw
                ? HalParamDirection.ReadWrite
                : HalParamDirection.ReadOnly;
        }

        /// <summary>
        /// IO and any unlisted direction map to the IO value.
        /// </summary>
        internal static Pb.HalPinDirection MapToPbEnum(this HalPinDirection pd)
        {
            switch (pd)
            {
                case HalPinDirection.In:
                    return Pb.HalPinDirection.MtHalrcommandPinIn;
                case HalPinDirection.Out:
                    return Pb.HalPinDirection.MtHalrcommandPinOut;
                default:
                    return Pb.HalPinDirection.MtHalrcommandPinIo;
            }
        }

        internal static HalPinDirection MapFromPbEnum(this Pb.HalPinDirection pd)
        {
            switch (pd)
            {
                case Pb.HalPinDirection.MtHalrcommandPinIn:
                    return HalPinDirection.In;
                case Pb.HalPinDirection.MtHalrcommandPinOut:
                    return HalPinDirection.Out;
                default:
                    return HalPinDirection.IO;
            }
        }
    }
}
