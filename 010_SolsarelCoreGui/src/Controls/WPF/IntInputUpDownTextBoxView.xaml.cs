/*
 * Connects an integer up/down text box to its view model while the view is active. The text is
 * bound both ways, focus and the Return and Escape keys are reported to the view model, and the
 * two buttons run its increment and decrement commands. The view model can ask the box to select
 * all its text or make it read-only. All subscriptions are disposed when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class IntInputUpDownTextBoxViewBase : ReactiveUserControl<IntInputUpDownTextBoxVm>
    {
        public IntInputUpDownTextBoxViewBase()
        {
        }
    }

    public partial class IntInputUpDownTextBoxView
    {
        public IntInputUpDownTextBoxView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.Bind(this.ViewModel, vm => vm.DisplayValue, view => view.txtDisplayValue.Text)
                            .DisposeWith(disposables);
                        // WhenAnyValue also emits the current focus state at once, so the view
                        // model starts in step; the null check skips updates while no view model
                        // is set.
                        this.WhenAnyValue(view => view.txtDisplayValue.IsFocused)
                            .Subscribe(focused =>
                                       {
                                           if (this.ViewModel != null)
                                           {
                                               this.ViewModel.Focused = focused;
                                           }
                                       }).DisposeWith(disposables);
                        this.BindCommand(this.ViewModel, vm => vm.Increment, view => view.btnIncr).DisposeWith(disposables);
                        this.BindCommand(this.ViewModel, vm => vm.Decrement, view => view.btnDec).DisposeWith(disposables);
                        // The SelectAll hook and the read-only binding are made only if a view
                        // model is present at activation; a view model set later gets them at the
                        // next activation.
                        if (this.ViewModel != null)
                        {
                            Observable.FromEventPattern(
                                            h => this.ViewModel.SelectAll += h,
                                            h => this.ViewModel.SelectAll -= h)
                                      .Subscribe(
                                           _ => this.txtDisplayValue.SelectAll())
                                      .DisposeWith(disposables);
                            this.OneWayBind(
                                    this.ViewModel,
                                    vm => vm.IsReadonly,
                                    view => view.txtDisplayValue.IsReadOnly)
                                .DisposeWith(disposables);
                        }
                    });
        }

        /// <summary>
        /// Return accepts the typed value and Escape cancels the edit. Other keys are ignored, and
        /// nothing happens when no view model is set.
        /// </summary>
        private void txtDisplayValue_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.ViewModel?.AcceptValueKeyPressed();
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.ViewModel?.CancelEdit();
            }
        }
    }
}
