/*
 * Hosts a WPF view for whatever object is in ViewModel and re-resolves that view whenever
 * ViewModel or ViewContractObservable changes. Both dependency properties share one change
 * callback, which pushes a Unit into a private subject. The constructor subscribes to that
 * subject: it switches to the newest contract stream, pairs each contract with the current
 * ViewModel and calls ResolveViewForViewModel, which sets Content to the located view or to
 * DefaultContent. A second subscription records the latest contract on the main-thread scheduler,
 * and the ViewContract getter returns that value. Inside a unit test runner none of this is wired.
 */
using System;
using System.Windows;

using ReactiveUI;

using Splat;

using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class CustomViewModelViewHost : System.Windows.Controls.ContentControl, IViewFor, IActivatableView, IEnableLogger, IDisposable
    {
        public CustomViewModelViewHost()
        {
            // Under a test runner the contract stream never emits and the constructor returns
            // early, so property changes still signal the subject but nothing is subscribed to it.
            if (ModeDetector.InUnitTestRunner())
            {
                ViewContractObservable = Observable.Never<string>();
                return;
            }

            // Each change signal re-reads ViewContractObservable, and Switch drops the previous
            // contract stream, so only the most recently assigned observable supplies contracts.
            var resolveViewContract = _updateViewModel
                .Select(_ => ViewContractObservable)
                .Switch();

            // The view model is sampled from the property at each signal rather than taken from
            // the change arguments.
            var whenViewModelChanges = _updateViewModel.Select(_ => ViewModel);

            // CombineLatest emits only after both streams have produced a value, so no view is
            // resolved until one of the two properties first changes. For example, setting
            // ViewModel to vm while the contract is the default pairs "" with vm and resolves
            // without a contract.
            resolveViewContract
                .CombineLatest(whenViewModelChanges, (contract, vm) => new { ViewModel = vm, Contract = contract })
                .Subscribe(x => ResolveViewForViewModel(x.ViewModel, x.Contract));

            resolveViewContract
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => _viewContract = x);
        }

        /// <summary>
        /// Stream of contract names used for view lookup; assigning a new observable triggers
        /// re-resolution through SomethingChanged.
        /// </summary>
        public IObservable<string> ViewContractObservable
        {
            get { return (IObservable<string>)GetValue(ViewContractObservableProperty); }
            set { SetValue(ViewContractObservableProperty, value); }
        }

        public object DefaultContent
        {
            get { return GetValue(DefaultContentProperty); }
            set { SetValue(DefaultContentProperty, value); }
        }

        public object ViewModel
        {
            get { return GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// The getter returns the contract recorded by the main-thread subscription, so it may
        /// trail the stream. The setter wraps the value in a one-item observable and assigns it to
        /// ViewContractObservable.
        /// </summary>
        public string ViewContract
        {
            get { return _viewContract; }
            set { ViewContractObservable = Observable.Return(value); }
        }

        /// <summary>
        /// When left null, ResolveViewForViewModel uses ReactiveUI.ViewLocator.Current.
        /// </summary>
        public IViewLocator ViewLocator { get; set; }

        private string _viewContract;

        public static readonly DependencyProperty DefaultContentProperty =
            DependencyProperty.Register("DefaultContent", typeof(object), typeof(CustomViewModelViewHost), new PropertyMetadata(null));

        /// <summary>
        /// Shares the SomethingChanged callback with ViewContractObservable, so a change to either
        /// one triggers the same re-resolution.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(object), typeof(CustomViewModelViewHost), new PropertyMetadata(null, SomethingChanged));

        /// <summary>
        /// The default is a single empty-string contract, so a host with no contract set resolves
        /// views without one.
        /// </summary>
        public static readonly DependencyProperty ViewContractObservableProperty =
            DependencyProperty.Register("ViewContractObservable", typeof(IObservable<string>), typeof(CustomViewModelViewHost), new PropertyMetadata(Observable.Return(String.Empty), SomethingChanged));

        bool _isDisposed;
        
        /// <summary>
        /// Carries the change signal from SomethingChanged to the constructor's subscriptions. It
        /// is disposed in Dispose(bool).
        /// </summary>
        readonly Subject<Unit> _updateViewModel = new();
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the CustomViewModelViewHost and optionally releases the managed resources.
        /// </summary>
        /// <param name="isDisposing">
        /// If true, releases both managed and unmanaged resources;
        /// If false, releases only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Makes repeated Dispose calls no-ops.
            if (_isDisposed) return;
            
            if (isDisposing)
            {
                _updateViewModel?.Dispose();
            }

            _isDisposed = true;
        }
        
        /// <summary>
        /// The new property value is ignored. The callback only signals, and the pipeline re-reads
        /// both properties itself.
        /// </summary>
        static void SomethingChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var viewHost = (CustomViewModelViewHost)dependencyObject;
            viewHost._updateViewModel.OnNext(Unit.Default);
        }

        void ResolveViewForViewModel(object viewModel, string contract)
        {
            // A null view model shows DefaultContent and skips lookup.
            if (viewModel == null)
            {
                Content = DefaultContent;
                return;
            }

            var viewLocator = ViewLocator ?? ReactiveUI.ViewLocator.Current;
            // A null or empty contract skips the contract lookup. A contract lookup that returns
            // null falls back to the plain lookup. For example, with contract "Compact" and no
            // view registered under it, viewByContract is null and ResolveView(viewModel) decides.
            var viewByContract = string.IsNullOrEmpty(contract)
                ? null
                : viewLocator.ResolveView(viewModel, contract);
            var viewByFallback = viewByContract ?? viewLocator.ResolveView(viewModel);
            var view = viewByFallback;

            // Diagnostics are logged only when a contract was given. They record which lookup
            // produced the view, with "<not-used>" when the contract lookup succeeded.
            if (!string.IsNullOrEmpty(contract))
            {
                MenuDiagnostics.Log(
                    $"ViewHost contract='{contract}' vm={viewModel.GetType().FullName} resolvedContract={viewByContract?.GetType().FullName ?? "<null>"} resolvedFallback={(viewByContract is null ? viewByFallback?.GetType().FullName ?? "<null>" : "<not-used>")}");
            }

            // Neither lookup found a view, so the host falls back to DefaultContent and logs a
            // warning plus a diagnostic line.
            if (view == null)
            {
                Content = DefaultContent;
                this.Log().Warn($"The {nameof(CustomViewModelViewHost)} could not find a valid view for the view model of type {viewModel.GetType()} and value {viewModel}.");
                MenuDiagnostics.Log($"ViewHost missing view contract='{contract}' vm={viewModel.GetType().FullName}");
                return;
            }

            // The view receives its view model before it is placed in Content.
            view.ViewModel = viewModel;
            Content = view;
        }

    }
}
