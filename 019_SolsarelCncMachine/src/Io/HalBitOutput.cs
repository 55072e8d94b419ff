/*
 * Machine outputs of bool, double, int and uint backed by a HAL pin, built on HalOutputBase. Each
 * publishes the pin's value on every ValueChanged event through an observable seeded with the
 * current value, and SetValue writes the pin only while the output is enabled; writes while
 * disabled are dropped without error. HalTimeLimitedBitOutput watches its own ValueObs and writes
 * false after a timeout each time a true value is observed.
 */
namespace Solsarel.Cnc.Machine.Io
{
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using global::Bellefen.Core;

    public class HalBitOutput : HalOutputBase, IMachineOutput<bool>
    {
        public HalBitOutput(HalPin outputPin)
            : base(outputPin)
        {
            // There is no StartWith here; the value passed to Publish alone gives new subscribers
            // the current state.
            var valueChanged =
                Observable.FromEventPattern(
                    h => OutputPin.ValueChanged += h,
                    h => OutputPin.ValueChanged -= h)
                .ObserveOn(Scheduler.Immediate)
                .Select(_ => OutputPin.Bit);

            var publishedValueObs =
                valueChanged.Publish(Value);

            ValueObs = publishedValueObs;

            Cleanup.Add(publishedValueObs.Connect());
        }

        public bool Value => OutputPin.Bit;

        public IObservable<bool> ValueObs { get; }

        /// <summary>
        /// A disabled output ignores the call, so the pin keeps its last value.
        /// </summary>
        public void SetValue(bool value)
        {
            if (Enabled)
            {
                OutputPin.Bit = value;
            }
        }
    }

    public class HalFloatOutput : HalOutputBase, IMachineOutput<double>
    {
        public HalFloatOutput(HalPin outputPin)
            : base(outputPin)
        {
            var valueChanged =
                Observable.FromEventPattern(
                    h => OutputPin.ValueChanged += h,
                    h => OutputPin.ValueChanged -= h)
                .ObserveOn(Scheduler.Immediate)
                .Select(_ => OutputPin.Float);

            var publishedValueObs = valueChanged.Publish(Value);

            ValueObs = publishedValueObs;

            Cleanup.Add(publishedValueObs.Connect());
        }

        public double Value => OutputPin.Float;

        public IObservable<double> ValueObs { get; }

        public void SetValue(double value)
        {
            if (Enabled)
            {
                OutputPin.Float = value;
            }
        }
    }

    public class HalInt32Output : HalOutputBase, IMachineOutput<int>
    {
        public HalInt32Output(HalPin outputPin)
            : base(outputPin)
        {
            var valueChanged =
                Observable.FromEventPattern(
                    h => OutputPin.ValueChanged += h,
                    h => OutputPin.ValueChanged -= h)
                .ObserveOn(Scheduler.Immediate)
                .Select(_ => OutputPin.S32);

            var publishedValueObs = valueChanged.Publish(Value);

            ValueObs = publishedValueObs;

            Cleanup.Add(publishedValueObs.Connect());
        }

        public int Value => OutputPin.S32;

        public IObservable<int> ValueObs { get; }

        public void SetValue(int value)
        {
            if (Enabled)
            {
                OutputPin.S32 = value;
            }
        }
    }

    public class HalUInt32Output : HalOutputBase, IMachineOutput<uint>
    {
        public HalUInt32Output(HalPin outputPin)
            : base(outputPin)
        {
            var valueChanged =
                Observable.FromEventPattern(
                    h => OutputPin.ValueChanged += h,
                    h => OutputPin.ValueChanged -= h)
                .ObserveOn(Scheduler.Immediate)
                .Select(_ => OutputPin.U32);

            var publishedValueObs = valueChanged.Publish(Value);

            ValueObs = publishedValueObs;

            Cleanup.Add(publishedValueObs.Connect());
        }

        public uint Value => OutputPin.U32;

        public IObservable<uint> ValueObs { get; }

        public void SetValue(uint value)
        {
            if (Enabled)
            {
                OutputPin.U32 = value;
            }
        }
    }

    /// <summary>
    /// Each emission of ValueObs cancels any pending timer and a true value starts a new one; with
    /// the default 60, a true observed at t=0 leads to SetValue(false) at t=60 unless another
    /// emission comes first.
    /// </summary>
    public class HalTimeLimitedBitOutput : HalBitOutput, ITimeLimitedMachineOutput<bool>
    {
        public HalTimeLimitedBitOutput(HalPin outputPin, double timeoutSeconds = 60)
            : base(outputPin)
        {
            TimeoutSeconds = timeoutSeconds;

            ValueObs.ObserveOn(Scheduler.Immediate).Subscribe(enabled =>
            {
                if (this.timeoutSub_ != null)
                {
                    this.timeoutSub_.Dispose();
                    this.timeoutSub_ = null;
                }

                if (enabled)
                {
                    // Interval would fire repeatedly, so the callback disposes the subscription
                    // after its first tick.
                    this.timeoutSub_ = Observable.Interval(TimeSpan.FromSeconds(TimeoutSeconds))
                        .Subscribe(_ =>
                   {
                       // Goes through the enabled check, so a disabled output stays true after the
                       // timeout.
                       SetValue(false);

                       if (this.timeoutSub_ != null)
                       {
                           this.timeoutSub_.Dispose();
                           this.timeoutSub_ = null;
                       }
                   });
                }
            });
        }

        /// <summary>
        /// Cancels a pending timer first so it cannot write the pin after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.timeoutSub_ != null)
            {
                this.timeoutSub_.Dispose();
                this.timeoutSub_ = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Read only when a timer starts, so a change applies from the next true value.
        /// </summary>
        public double TimeoutSeconds { get; set; }
        private IDisposable timeoutSub_;
    }
}
