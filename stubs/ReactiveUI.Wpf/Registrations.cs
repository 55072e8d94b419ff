// Stand-in for the ReactiveUI.WPF package: what it registers with ReactiveUI. ReactiveUI itself
// looks this class up by name (ReactiveUI.Wpf.Registrations) when it initializes.
using System;
using System.Reactive.Concurrency;
using Splat;

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            if (registerFunction == null) { throw new ArgumentNullException(nameof(registerFunction)); }

            // A process without the WPF framework (tests of plain classes) has nothing to register.
            if (Type.GetType("System.Windows.DependencyObject, WindowsBase") == null) { return; }

            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            registerFunction(() => new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
            registerFunction(() => new AutoDataTemplateBindingHook(), typeof(IPropertyBindingHook));

            if (!ModeDetector.InUnitTestRunner())
            {
                RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => DispatcherScheduler.Current);
                RxApp.TaskpoolScheduler = TaskPoolScheduler.Default;
            }

            RxApp.SuppressViewCommandBindingMessage = true;
        }
    }
}
