/*
 * Shows a modal window for an instance search view model. The loading message shows the view
 * model's WindowTitle, and the window closes itself when the view model's Close flag becomes true.
 * On close, DialogResult is true only if SelectedInstance is non-null. A ShowDialog caller can use
 * that to tell a chosen instance from a cancel.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Markup;


namespace Solsarel.Cnc.Machine.Launching.Gui.WPF
{
    /// <summary>
    /// Interaction logic for InstanceSearchDialog.xaml
    /// </summary>
    public partial class InstanceSearchDialog : Window, IViewFor<InstanceSearchVm>, IComponentConnector
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(InstanceSearchVm), typeof(InstanceSearchDialog), new PropertyMetadata(null));
        public InstanceSearchVm? ViewModel { get => GetValue(ViewModelProperty) as InstanceSearchVm; set => SetValue(ViewModelProperty, value); }

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            // Anything that is not an InstanceSearchVm is stored as null by the as cast.
            set => ViewModel = value as InstanceSearchVm;
        }
        public InstanceSearchDialog(InstanceSearchVm instanceSelectionVm)
        {
            // This is assigned before InitializeComponent and activation, so the activation
            // bindings have a view model from the start.
            ViewModel = instanceSelectionVm;

            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.WindowTitle, view => view.loadingMessageBlock.Text).DisposeWith(disposables);

                // WhenAnyValue also emits the current value on subscription, so a Close flag that
                // is already true at activation closes the window at once. A false value does
                // nothing.
                this.WhenAnyValue(x => x.ViewModel.Close).Subscribe(x =>
                {
                    if (x)
                    {
                        DialogResult = ViewModel?.SelectedInstance != null;
                        Close();
                    }
                }).DisposeWith(disposables);
            });
        }
    }
}
