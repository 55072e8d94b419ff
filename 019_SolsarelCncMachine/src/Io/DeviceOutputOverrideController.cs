/*
 * Turns override commands into writes on the pins of the bindings built by
 * DeviceOutputHalComponent. A channel name is normalised with DeviceOutputHal.GetSafeName and
 * looked up case-insensitively among the bindings' SafeName values. ForceOn and ForceOff write the
 * desired value and then pulse the set pin, while Release pulses the release pin. Each pulse
 * drives its pin false, then true, and a 250 ms timer drops it back to false. Pending timers are
 * held in a CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Command;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Contract for looking up overridable channels and executing override commands against them.
    /// </summary>
    public interface IDeviceOutputOverrideController
        : ICommandHandler<MachineDeviceOutputOverrideCommand>
    {
        IReadOnlyList<DeviceOutputOverrideBinding> OverrideChannels { get; }
        bool Enabled { get; }
        IObservable<bool> EnabledObs { get; }
        bool TryGetOverride(string channelName, out DeviceOutputOverrideBinding binding);
    }

    /// <summary>
    /// Command/state layer for manual device output overrides.
    /// </summary>
    public class DeviceOutputOverrideController
        : ReactiveObject
        , IDeviceOutputOverrideController
        , IDisposable
    {
        /// <summary>
        /// ToDictionary throws ArgumentException if two bindings have SafeName values equal under
        /// case-insensitive comparison.
        /// </summary>
        private readonly Dictionary<string, DeviceOutputOverrideBinding> bindingsBySafeName_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private bool disposed_;

        public IReadOnlyList<DeviceOutputOverrideBinding> OverrideChannels { get; }

        /// <summary>
        /// True as soon as one channel is overridable; the channel list is fixed after
        /// construction, so the value never changes.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return OverrideChannels.Count > 0;
            }
        }

        public IObservable<bool> EnabledObs { get; }

        public DeviceOutputOverrideController(DeviceOutputHalComponent halComponent)
        {
            // A null component or null Overrides gives an empty list, leaving the controller
            // disabled instead of throwing.
            var bindings = halComponent?.Overrides?.ToList() ?? new List<DeviceOutputOverrideBinding>();
            OverrideChannels = new ReadOnlyCollection<DeviceOutputOverrideBinding>(bindings);
            bindingsBySafeName_ = bindings.ToDictionary(
                b => b.SafeName,
                StringComparer.OrdinalIgnoreCase
            );
            // Emits the single fixed value of Enabled and completes, which is enough because the
            // channel set cannot change.
            EnabledObs = Observable.Return(Enabled);
        }

        /// <summary>
        /// Null or blank names return false with binding null; any other name is normalised before
        /// lookup, so callers may pass the raw channel name.
        /// </summary>
        public bool TryGetOverride(string channelName, out DeviceOutputOverrideBinding binding)
        {
            binding = null;

            if (string.IsNullOrWhiteSpace(channelName))
            {
                return false;
            }

            var safeName = DeviceOutputHal.GetSafeName(channelName);
            return bindingsBySafeName_.TryGetValue(safeName, out binding);
        }

        /// <summary>
        /// A null command, an unknown channel or a command type other than the three handled below
        /// is ignored without error.
        /// </summary>
        public void Execute(MachineDeviceOutputOverrideCommand command)
        {
            if (command == null ||
                !TryGetOverride(command.ChannelName, out var binding))
            {
                return;
            }

            switch (command.CommandType)
            {
                case MachineDeviceOutputOverrideCommandType.ForceOn:
                    SetOverride(binding, true);
                    break;

                case MachineDeviceOutputOverrideCommandType.ForceOff:
                    SetOverride(binding, false);
                    break;

                case MachineDeviceOutputOverrideCommandType.Release:
                    Pulse(binding.OverrideRelease);
                    break;
            }
        }

        private void SetOverride(DeviceOutputOverrideBinding binding, bool value)
        {
            // The value is written before the set pulse so the value pin already holds the
            // requested state when the set edge rises.
            binding.OverrideValue.SetValue(value);
            Pulse(binding.OverrideSet);
        }

        private void Pulse(IMachineOutput<bool> output)
        {
            // Driving false first guarantees a rising edge even if an earlier pulse on the same
            // pin is still high.
            output.SetValue(false);
            output.SetValue(true);

            /*
             * Keep the request mounted long enough for the controller's periodic
             * handshake to observe it even when scheduler wakeups are late.
             */
            Observable.Timer(TimeSpan.FromMilliseconds(250))
                .Subscribe(_ => output.SetValue(false))
                .DisposeWith(cleanup_);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent; disposing the composite cancels any timer that has not fired yet, so that
        /// pin stays true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                cleanup_.Dispose();
            }

            disposed_ = true;
        }
    }
}
