/*
 * Shows a modal list of instances from an InstanceSelectionVm, binds the list selection both ways
 * to SelectedInstance, and routes the OK and Cancel buttons to the view model's commands. All
 * bindings are made inside WhenActivated, so they are created when the window activates and torn
 * down together through the shared CompositeDisposable when it deactivates. The window closes
 * itself only when the view model's Close becomes true, and the dialog result then reports whether
 * an instance is selected.
 */
using System;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;

using Solsarel.Cnc.Gui.Machine.WPF;
using Bellefen.Core;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF {
    /// <summary>
    /// Interaction logic for InstanceSelectionDialog.xaml
    /// </summary>
    public partial class InstanceSelectionDialog : Window, IViewFor<InstanceSelectionVm> {
        #region Fields

        /// <summary>
        /// Registered as a dependency property so that changes to ViewModel raise notifications the
        /// WhenAnyValue chain below can observe.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(InstanceSelectionVm), typeof(InstanceSelectionDialog));

        #endregion

        #region Properties

        public InstanceSelectionVm ViewModel {
            get => GetValue(ViewModelProperty) as InstanceSelectionVm;
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel {
            get => ViewModel;
            // The as cast stores a view model of any other type as null.
            set => ViewModel = value as InstanceSelectionVm;
        }

        #endregion

        #region Methods

        public InstanceSelectionDialog(InstanceSelectionVm instanceSelectionVm) {
            // Assigned before InitializeComponent so the view model is already in place when the
            // activation block creates its bindings.
            ViewModel = instanceSelectionVm;

            InitializeComponent();

            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel,
                                vm => vm.WindowTitle,
                                view => view.Title)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                                vm => vm.Instances,
                                view => view.instanceList.ItemsSource)
                    .DisposeWith(disposables);

                // Two-way binding: choosing a row sets SelectedInstance, and setting
                // SelectedInstance in the view model moves the list highlight.
                this.Bind(ViewModel,
                          vm => vm.SelectedInstance,
                          view => view.instanceList.SelectedItem)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.InstanceSelected,
                                 view => view.okButton)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.Cancel,
                                 view => view.cancelButton)
                    .DisposeWith(disposables);

                var subscription = this.WhenAnyValue(x => x.ViewModel.Close)
                    .Subscribe(x => {
                        if (x) {
                            // Becomes the return value of ShowDialog: true only when a non-null
                            // instance is selected at the moment Close fires, and the
                            // null-conditional also yields false if ViewModel is null.
                            this.DialogResult = ViewModel?.SelectedInstance != null;

                            Close();
                        }
                    });

                disposables.Add(subscription);
            });
        }

        #endregion
    }
}
