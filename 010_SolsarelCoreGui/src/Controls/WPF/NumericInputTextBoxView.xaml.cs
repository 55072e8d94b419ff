/*
 * Connects a numeric text box to an INumericTextBox view model while the view is active. It
 * follows the same pattern as the integer up/down box, but has no buttons and adds a tip line. The
 * text is bound both ways, and focus and the Return and Escape keys are passed to the view model.
 * The view model can request a select-all, set the box read-only, or send a tip string that shows
 * or hides the tip text. All of these subscriptions are disposed on deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class NumericTextBoxViewBase : ReactiveUserControl<INumericTextBox>
    {
        public NumericTextBoxViewBase()
        {
        }
    }

    public partial class NumericInputTextBoxView
    {
        public NumericInputTextBoxView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        // The tip starts hidden on each activation until the view model sends one;
                        // Hidden keeps the tip's layout space reserved, so showing it does not
                        // shift the box.
                        this.txtTip.Visibility = System.Windows.Visibility.Hidden;
                        this.Bind(this.ViewModel, vm => vm.DisplayValue, view => view.txtDisplayValue.Text)
                            .DisposeWith(disposables);
                        this.WhenAnyValue(view => view.txtDisplayValue.IsFocused)
                            .Subscribe(focused =>
                                       {
                                           if (this.ViewModel != null)
                                           {
                                               this.ViewModel.Focused = focused;
                                           }
                                       }).DisposeWith(disposables);
                        // These hooks need a view model present at activation; without one, only
                        // the text and focus bindings exist.
                        if (this.ViewModel != null)
                        {
                            Observable.FromEventPattern(
                                            h => this.ViewModel.SelectAll += h,
                                            h => this.ViewModel.SelectAll -= h)
                                      .Subscribe(
                                           _ => this.txtDisplayValue.SelectAll())
                                      .DisposeWith(disposables);
                            Observable.FromEventPattern<string>(
                                            h => this.ViewModel.ShowTip += h,
                                            h => this.ViewModel.ShowTip -= h)
                                      .Subscribe(
                                           tp =>
                                           {
                                               // A null or empty tip clears and hides the tip text.
                                               // For example, sending "" after "must be positive"
                                               // removes the message, while any other string is
                                               // shown as given.
                                               if (string.IsNullOrEmpty(tp.EventArgs))
                                               {
                                                   this.txtTip.Text = string.Empty;
                                                   this.txtTip.Visibility = System.Windows.Visibility.Hidden;
                                               }
                                               else
                                               {
                                                   this.txtTip.Text = tp.EventArgs;
                                                   this.txtTip.Visibility = System.Windows.Visibility.Visible;
                                               }
                                           })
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
        /// Return accepts the value and Escape cancels the edit. Other keys do nothing, and no key
        /// does anything without a view model.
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
