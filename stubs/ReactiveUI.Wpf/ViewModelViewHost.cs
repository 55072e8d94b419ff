// Stand-in for the ReactiveUI.WPF package: ViewModelViewHost, a content control that shows the
// view the view locator resolves for ViewModel (by ViewContract when set), or DefaultContent when
// there is no view model or no view for it.
using System.Windows;
using System.Windows.Controls;
using Splat;

namespace ReactiveUI
{
    /// <summary>
    /// A plain ContentControl in this stub: ReactiveUI's host is a TransitioningContentControl that
    /// animates a change of view, while this one swaps the content at once.
    /// </summary>
    public class ViewModelViewHost : ContentControl, IViewFor, IEnableLogger
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnSomethingChanged));

        public static readonly DependencyProperty ViewContractProperty = DependencyProperty.Register(
            nameof(ViewContract), typeof(string), typeof(ViewModelViewHost), new PropertyMetadata(null, OnSomethingChanged));

        public static readonly DependencyProperty DefaultContentProperty = DependencyProperty.Register(
            nameof(DefaultContent), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnSomethingChanged));

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public string ViewContract
        {
            get => (string)GetValue(ViewContractProperty);
            set => SetValue(ViewContractProperty, value);
        }

        public object DefaultContent
        {
            get => GetValue(DefaultContentProperty);
            set => SetValue(DefaultContentProperty, value);
        }

        public IViewLocator ViewLocator { get; set; }

        private static void OnSomethingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewModelViewHost)d).ResolveView();
        }

        private void ResolveView()
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                Content = DefaultContent;
                return;
            }

            var locator = ViewLocator ?? ReactiveUI.ViewLocator.Current;
            var view = locator.ResolveView(viewModel, ViewContract);
            // This falls back to the view without a contract; ReactiveUI's host has
            // ContractFallbackByPass to turn that off, which this stub lacks.
            if (view == null && !string.IsNullOrEmpty(ViewContract))
            {
                view = locator.ResolveView(viewModel);
            }

            if (view == null)
            {
                this.Log().Warn($"Couldn't find view for '{viewModel}'.");
                Content = DefaultContent;
                return;
            }

            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
