/*
 * Wraps HAL pins as machine inputs of bool, double, int and uint. Each constructor subscribes to
 * the pin's ValueChanged event, reads the pin's current value when the event fires, and publishes
 * it through a connectable observable seeded with the value at construction. The observable is
 * connected at once and its connection is stored in Cleanup, so the event subscription lasts until
 * Dispose. Value always reads the pin directly. The overridable variant adds a second pin that
 * holds an override flag and can be written.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Invert is applied both to Value and to every value in ValueObs.
    /// </summary>
    public class HalBitInput : IMachineInput<bool>, IDisposable
    {
        public HalBitInput(HalPin inputPin, bool invert = false)
        {
            inputPin_ = inputPin ?? 
                throw new ArgumentNullException(nameof(inputPin));

            Invert = invert;

            // The pin is read at event time rather than from the event arguments; Immediate runs
            // the projection on the thread that raises the event.
            var valueChangedObs = 
                Observable
                    .FromEventPattern(
                        h => inputPin_.ValueChanged += h,
                        h => inputPin_.ValueChanged -= h)
                    .ObserveOn(Scheduler.Immediate)
                    .Select(_ => Invert ? !inputPin_.Bit : inputPin_.Bit);

            // Publishing with an initial value keeps the latest value, so each new subscriber
            // first receives the current state before later changes.
            var publishedValueObs = valueChangedObs
                .StartWith(Invert ? !inputPin_.Bit : inputPin_.Bit)
                .Publish(Invert ? !inputPin_.Bit : inputPin_.Bit);
            ValueObs = publishedValueObs;
            // Connecting here makes the stream hot; disposing the connection through Cleanup
            // detaches from the pin event.
            Cleanup.Add(publishedValueObs.Connect());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    Cleanup.Dispose();
                }

                disposed_ = true;
            }
        }

        /// <summary>
        /// Protected so subclasses add their own connections and release them all with one Dispose.
        /// </summary>
        protected CompositeDisposable Cleanup { get; } =
            new CompositeDisposable();

        public IObservable<bool> ValueObs { get; }

        public bool Value =>
            !Invert ? inputPin_.Bit : !inputPin_.Bit;

        public bool Invert { get; }

        private readonly HalPin inputPin_;
        private bool disposed_;
    }

    /// <summary>
    /// Always reads the input uninverted, and adds a second pin carrying an override flag that can
    /// be read, observed and written.
    /// </summary>
    public class HalOverridableBitInput : HalBitInput, IMachineInputOverridable<bool>
    {
        public HalOverridableBitInput(HalPin inputPin, HalPin overridePin)
            : base(inputPin)
        {
            overridePin_ = overridePin ??
                throw new ArgumentNullException(nameof(overridePin));

            var overrideChangedObs =
                Observable
                    .FromEventPattern(
                        h => overridePin_.ValueChanged += h,
                        h => overridePin_.ValueChanged -= h)
                    .Select(_ => overridePin_.Bit)
                    .ObserveOn(Scheduler.Immediate);

            // Seeded with the override bit as it stands at construction; there is no StartWith, so
            // only later pin events add values.
            var publishedOvderideValue = overrideChangedObs.Publish(OverrideActive);
            OverrideActiveObs = publishedOvderideValue;
            Cleanup.Add(publishedOvderideValue.Connect());
        }

        // IMachineInputOverridable<bool> implementation

        public bool OverrideActive => overridePin_.Bit;

        public IObservable<bool> OverrideActiveObs { get; }

        /// <summary>
        /// Writes the override pin directly, with no enabled check.
        /// </summary>
        public void SetOverride(bool active)
        {
            overridePin_.Bit = active;
        }

        private readonly HalPin overridePin_;
    }

    /// <summary>
    /// Same publish-and-connect pattern as HalBitInput, reading the pin's Float value and without
    /// inversion.
    /// </summary>
    public class HalFloatInput : IMachineInput<double>, IDisposable
    {
        public HalFloatInput(HalPin inputPin)
        {
            inputPin_ = inputPin ??
                throw new ArgumentNullException(nameof(inputPin));

            var valueChanged =
                Observable
                    .FromEventPattern(
                        h => inputPin_.ValueChanged += h,
                        h => inputPin_.ValueChanged -= h)
                    .ObserveOn(Scheduler.Immediate)
                    .Select(_ => inputPin_.Float);

            var publishedValueObs = valueChanged.StartWith(inputPin_.Float).Publish(inputPin_.Float);

            ValueObs = publishedValueObs;
            Cleanup.Add(publishedValueObs.Connect());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    Cleanup.Dispose();
                }

                disposed_ = true;
            }
        }

        protected CompositeDisposable Cleanup { get; } = new CompositeDisposable();

        public IObservable<double> ValueObs { get; }

        public double Value => inputPin_.Float;

        private readonly HalPin inputPin_;
        private bool disposed_;
    }

    /// <summary>
    /// Same pattern, reading the pin's S32 value.
    /// </summary>
    public class HalInt32Input : IMachineInput<int>, IDisposable
    {
        public HalInt32Input(HalPin inputPin)
        {
            inputPin_ = inputPin ??
                throw new ArgumentNullException(nameof(inputPin));

            var valueChanged =
                Observable
                    .FromEventPattern(
                        h => inputPin_.ValueChanged += h,
                        h => inputPin_.ValueChanged -= h)
                    .ObserveOn(Scheduler.Immediate)
                    .Select(_ => inputPin_.S32);

            var publishedValueObs = valueChanged.StartWith(inputPin_.S32).Publish(inputPin_.S32);

            ValueObs = publishedValueObs;
            Cleanup.Add(publishedValueObs.Connect());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    Cleanup.Dispose();
                }

                disposed_ = true;
            }
        }

        protected CompositeDisposable Cleanup { get; } = new CompositeDisposable();

        public IObservable<int> ValueObs { get; }

        public int Value => inputPin_.S32;

        private readonly HalPin inputPin_;
        private bool disposed_;
    }

    /// <summary>
    /// Same pattern, reading the pin's U32 value.
    /// </summary>
    public class HalUInt32Input : IMachineInput<uint>, IDisposable
    {
        public HalUInt32Input(HalPin inputPin)
        {
            inputPin_ = inputPin ??
                throw new ArgumentNullException(nameof(inputPin));

            var valueChanged =
                Observable
                    .FromEventPattern(
                        h => inputPin_.ValueChanged += h,
                        h => inputPin_.ValueChanged -= h)
                    .ObserveOn(Scheduler.Immediate)
                    .Select(_ => inputPin_.U32);

            var publishedValueObs = valueChanged.StartWith(inputPin_.U32).Publish(inputPin_.U32);

            ValueObs = publishedValueObs;
            Cleanup.Add(publishedValueObs.Connect());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns early once disposed, so Cleanup is disposed at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
                return;

            if (disposing)
            {
                Cleanup.Dispose();
            }

            disposed_ = true;
        }
        protected CompositeDisposable Cleanup { get; } = new CompositeDisposable();

        public IObservable<uint> ValueObs { get; }

        public uint Value => inputPin_.U32;

        private readonly HalPin inputPin_;
        private bool disposed_;
    }
}
