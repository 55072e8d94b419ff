/*
 * Shows live status for the current tool, spindle speed, feed and dwell as display-ready strings.
 * The spindle speed is read from the motion status topic when the view model is constructed and
 * again on every activation. After that, each spindle status change updates it, throttled to 100
 * ms and marshalled to the dispatcher. The velocity, tool number and dwell streams are passed in
 * as observables. They are subscribed only while the view is active and formatted on the
 * dispatcher. All subscriptions are registered with the activation disposables, so deactivating
 * the view ends them and the next activation creates new ones.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using Bellefen.Core;
using Solsarel.Core.Units;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using Solsarel.Core.Reactive;
using Solsarel.Cnc.Machine.Pose;
namespace Solsarel.Cnc.Machine.Tooling.Gui {
	/// <summary>
	/// General status information about the current tool, spindle and
	/// velocity state.
	/// </summary>
	public class ToolStatusVm:VmBase, IDisposable {

		/// <summary>
		/// Dispose only sets this flag, because the subscriptions are released on deactivation
		/// instead.
		/// </summary>
		bool disposed_ = false;

		MotionStatusTopic motionStatusTopic_;
		IValueFormatProvider<UnitDetail> unitFormatter_;
		IObservable<int> activeToolNumber_;
		IObservable<DualUnitVelocity> currentVelocity_;
		IObservable<double> dwellObs_;

		bool showSpindleVm_ = false;


		public TitledDoubleTextBoxVm SpindleRateVm { get; }
		public TitledValueVm<string> ActiveToolVm { get; }
		public TitledValueVm<string> CurrentVelocityVm { get; }
		public TitledValueVm<string> ActiveDwellVm { get; }

		public bool ShowSpindleVm {
			get { return showSpindleVm_; }
			set {
				// Change notification is raised only when the value actually differs.
				this.RaiseAndSetIfChanged(ref showSpindleVm_, value);
			}
		}

		public ToolStatusVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, 
			IValueFormatProvider<UnitDetail> unitFormatter,
			MotionStatusTopic motionStatusTopic, IObservable<int> activeToolNumber, 
			IObservable<DualUnitVelocity> velocity,
			IObservable<double> dwell) : base(schedulerProvider, translator) {
			
			this.motionStatusTopic_ = motionStatusTopic ?? throw new ArgumentNullException(nameof(motionStatusTopic));
			this.unitFormatter_ = unitFormatter ?? throw new ArgumentNullException(nameof(unitFormatter));
			this.activeToolNumber_ = activeToolNumber ?? throw new ArgumentNullException(nameof(activeToolNumber));
			this.currentVelocity_ = velocity ?? throw new ArgumentNullException(nameof(velocity));
			this.dwellObs_ = dwell ?? throw new ArgumentNullException(nameof(dwell));
			Title = Translator.Translate("Tool Status");

			// The speed box accepts the full range of double, and the format call shows it with no
			// decimals.
			SpindleRateVm = new TitledDoubleTextBoxVm("Spindle Speed", SchedulerProvider, Translator, double.MinValue, double.MaxValue);
			SpindleRateVm.SetValueFormat("F0", 0);
			SpindleRateVm.SetValue(motionStatusTopic_.SpindleSpeed);

			ActiveToolVm = new TitledValueVm<string> { Title = Translator.Translate("Tool") };
			CurrentVelocityVm = new TitledValueVm<string> { Title = Translator.Translate("Feed") };
			ActiveDwellVm = new TitledValueVm<string> { Title = Translator.Translate("Dwell") };

			
			this.WhenActivated((CompositeDisposable disposables) => {

				// The speed is re-read here because changes that happened while the view was
				// inactive were not observed.
				SpindleRateVm.SetValue(motionStatusTopic_.SpindleSpeed);
				// Throttle drops bursts of events and only reacts after 100 ms with no new event.
				// The topic is then read at that point instead of taking data from the event.
				Observable.FromEventPattern(
						(h) => motionStatusTopic_.SpindleStatusChanged += h,
						(h) => motionStatusTopic_.SpindleStatusChanged -= h)
					.Throttle(TimeSpan.FromMilliseconds(100))
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((_) => { 
						SpindleRateVm.SetValue(motionStatusTopic_.SpindleSpeed);
					})
					.DisposeWith(disposables);
   
				currentVelocity_.Throttle(TimeSpan.FromMilliseconds(100))
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((DualUnitVelocity vel) => {
						// The velocity is multiplied by 60 and rounded to a whole number, so 2.5
						// is shown as "150". The 100 ms throttle shows only the latest value from
						// each burst.
						CurrentVelocityVm.Value = (vel.InterpVelocity * 60.0).ToString("F0");
					})
					.DisposeWith(disposables);

				// Tool numbers are not throttled, so every change is shown. For example, a tool
				// number of 7 is shown as "7".
				activeToolNumber_.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((int toolno) => {
						ActiveToolVm.Value = toolno.ToString("F0");
					})
					.DisposeWith(disposables);

				dwellObs_.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((double dwellRemaining) => {
						// The dwell is shown with one decimal place, so 2.46 becomes "2.5".
						ActiveDwellVm.Value = dwellRemaining.ToString("F1");
					})
					.DisposeWith(disposables);
			});

		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if (!disposed_) {
				disposed_ = true;
			}
		}
	}
}
