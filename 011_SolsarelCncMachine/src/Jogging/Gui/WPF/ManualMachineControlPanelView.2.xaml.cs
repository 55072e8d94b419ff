/*
 * Binds the manual machine control panel to its view model and routes the jog buttons in each axis
 * row to that row's commands. Reactive bindings, created when the view activates, handle most of
 * the wiring. Two sliders are the exception, each with a one-way binding from the view model and a
 * separate subscription back to it: jog feed moves on a linear integer scale, and jog increment
 * moves on a base-10 logarithmic scale. Jog start and stop come from mouse handlers that the
 * axis-row button styles attach, and each handler finds its command through the button's
 * DataContext.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Solsarel.Core;
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Core.Gui.WPF;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

public partial class ManualMachineControlPanelView : ManualMachineControlPanelViewBase
{
    public ManualMachineControlPanelView()
    {
        this.InitializeComponent();
        // Each binding is added to the activation's disposables, so it is removed when the view
        // deactivates and made again on the next activation.
        this
            .WhenActivated((disposables) =>
            {
                this
                    .OneWayBind(ViewModel, vm => vm.AxisRows, view => view.lstAxes.ItemsSource)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.WorkOffsetTitle, view => view.hdrWorkOffset.Text)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.AvailableWorkOffsets, view => view.cmbWorkOffsets.ItemsSource)
                    .DisposeWith(disposables);
                this
                    .Bind(ViewModel, vm => vm.SelectedWorkOffset, view => view.cmbWorkOffsets.SelectedItem)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.ActiveWorkOffsetTitle, view => view.hdrActiveWorkOffset.Text)
                    .DisposeWith(disposables);
                // The path goes through ActiveWorkOffset, so the text follows both a new offset
                // object and a change to the current offset's Name.
                this
                    .OneWayBind(ViewModel, vm => vm.ActiveWorkOffset.Name, view => view.txtActiveWorkOffset.Text)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.ActivateWorkOffsetTitle, view => view.btnActivateWorkOffset.Content)
                    .DisposeWith(disposables);
                this
                    .BindCommand(ViewModel, vm => vm.ActivateWorkOffsetCommand, view => view.btnActivateWorkOffset)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.ZeroAllTitle, view => view.btnZeroAll.Content)
                    .DisposeWith(disposables);
                this
                    .BindCommand(ViewModel, vm => vm.ZeroAllCommand, view => view.btnZeroAll)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.MeasureWithTitle, view => view.hdrMeasureWith.Text)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.AvailableAttachmentNames, view => view.cmbAttachments.ItemsSource)
                    .DisposeWith(disposables);
                this
                    .Bind(ViewModel, vm => vm.SelectedAttachmentName, view => view.cmbAttachments.SelectedItem)
                    .DisposeWith(disposables);

                // The feed and increment radio groups are separate views, so only their view
                // models are passed down.
                this
                    .OneWayBind(ViewModel, vm => vm.JogFeedsRadioGroupVm, view => view.viewJogFeeds.ViewModel)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.JogIncrementSelectionVm.JogIncrementsRadioVm, view => view.viewJogIncrements.ViewModel)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.JogFeedInput, view => view.txtJogFeed.ViewModel)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.JogFeedInput.MinValue, view => view.sliderJogFeed.Minimum)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.JogFeedInput.MaxValue, view => view.sliderJogFeed.Maximum)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.JogFeedInput.TickFrequency, view => view.sliderJogFeed.TickFrequency)
                    .DisposeWith(disposables);
                // Writing the slider here also raises the drag subscription below, so a value set
                // from the view model passes back through SetJogFeedPercentageFromView. Only
                // consecutive duplicates are filtered out.
                this
                    .OneWayBind(ViewModel, vm => vm.JogFeedInput.Value, view => view.sliderJogFeed.Value)
                    .DisposeWith(disposables);
                // slider dragged
                this
                    .WhenAnyValue(view => view.sliderJogFeed.Value)
                    .Skip(1)
                    .Select((value) => (int)Math.Round(value))
                    .DistinctUntilChanged()
                    .Subscribe(SetJogFeedPercentageFromView)
                    .DisposeWith(disposables);
                // The slider works in log10 units while the text box shows the real increment, so
                // both pass through the same UserInput value.
                this
                    .OneWayBind(ViewModel, vm => vm.JogIncrementInput.UserInput, view => view.txtJogIncrement.ViewModel)
                    .DisposeWith(disposables);
                // The conversion maps decades to even slider steps. For example, 0.001 becomes -3
                // and 1 becomes 0.
                this
                    .OneWayBind(ViewModel, vm => vm.JogIncrementInput.UserInput.Value,
                        view => view.sliderJogIncrement.Value,
                        value => Math.Log10(value))
                    .DisposeWith(disposables);
                // Skip(1) drops the value WhenAnyValue emits on subscribing, so activation alone
                // does not write back. Pow inverts the Log10 above, and rounding to six decimals
                // clears float noise such as 0.10000000000000002, which becomes 0.1. A slider
                // position of -2.5 gives 0.003162.
                this
                    .WhenAnyValue(view => view.sliderJogIncrement.Value)
                    .Skip(1)
                    .Select((value) => Math.Round(Math.Pow(10.0, value), 6))
                    .DistinctUntilChanged()
                    .Subscribe(SetJogIncrementFromView)
                    .DisposeWith(disposables);
                this
                    .BindCommand(ViewModel, vm => vm.DecrementJogDistanceCommand, view => view.btnJogIncrementDecrement)
                    .DisposeWith(disposables);
                this
                    .BindCommand(ViewModel, vm => vm.IncrementJogDistanceCommand, view => view.btnJogIncrementIncrement)
                    .DisposeWith(disposables);

                // ReactiveUI's WhenAnyValue emits once the ViewModel in the path is set and again
                // on each HasSpindle change, so the null-forgiving operator does not mean a null
                // ViewModel is read.
                this
                    .WhenAnyValue(view => view.ViewModel!.HasSpindle)
                    .Subscribe(ShowHideSpindleColumn)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.SpindleSpeedVm.Title, view => view.hdrSpindleSpeed.Text)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.SpindleSpeedVm.UserInput, view => view.txtSpindleSpeed.ViewModel)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.SpindleStartTitle, view => view.btnSpindleStart.Content)
                    .DisposeWith(disposables);
                this
                    .BindCommand(ViewModel, vm => vm.SpindleStartCommand, view => view.btnSpindleStart)
                    .DisposeWith(disposables);
                this
                    .OneWayBind(ViewModel, vm => vm.SpindleStopTitle, view => view.btnSpindleStop.Content)
                    .DisposeWith(disposables);
                this
                    .BindCommand(ViewModel, vm => vm.SpindleStopCommand, view => view.btnSpindleStop)
                    .DisposeWith(disposables);
            });
    }

    #region Event Handlers
    // Note: These event handlers are bound to the jog buttons in the axis rows via
    // button styles in ManualMachineControlPanelView.xaml.
    private void JogNegative_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Jogging starts on the preview button-down, and a button-up or mouse-leave stops it. The
        // result is hold-to-jog.
        ExecuteJogCommand(sender, (row) => row.JogNegativeCommand);
    }

    private void JogPositive_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        ExecuteJogCommand(sender, (row) => row.JogPositiveCommand);
    }

    private void JogStop_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        ExecuteJogCommand(sender, (row) => row.JogStopCommand);
    }

    /// <summary>
    /// If the pointer leaves while the button is still held, the button-up is raised over another
    /// element, so the stop is sent here.
    /// </summary>
    private void JogStop_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            ExecuteJogCommand(sender, (row) => row.JogStopCommand);
        }
    }

    /// <summary>
    /// The command is chosen by a selector, so all four jog handlers share the lookup, the null
    /// check and the CanExecute check.
    /// </summary>
    private static void ExecuteJogCommand(object? sender, Func<ManualAxisControlRowVm, ReactiveCommand<Unit, Unit>?> commandSelector)
    {
        // The sender comes from the axis-row template, so its DataContext is that row's view
        // model. Any other sender or DataContext is ignored.
        if ((sender as FrameworkElement)?.DataContext is not ManualAxisControlRowVm axisRow)
        {
            return;
        }

        ReactiveCommand<Unit, Unit>? command = commandSelector(axisRow);
        // The selector may return null, and that case is skipped quietly without raising an error.
        if (command == null)
        {
            return;
        }

        // Going through ICommand runs the command right away. ReactiveCommand.Execute() would
        // return an observable that does nothing until something subscribes to it.
        ICommand iCmd = command;
        // A command that cannot run, such as one already executing or disabled by its view model,
        // is skipped instead of being invoked.
        if (iCmd.CanExecute(Unit.Default))
        {
            iCmd.Execute(Unit.Default);
        }
    }
    #endregion

    #region Panel Logic
    private void ShowHideSpindleColumn(bool hasSpindle)
    {
        // Collapsing the group alone would leave its grid column taking space, so the column width
        // is changed as well.
        this.grpSpindle.Visibility = hasSpindle ? Visibility.Visible : Visibility.Collapsed;
        // With a spindle, the column takes a 1* share of the remaining width. Without one, a fixed
        // width of zero removes it from the layout.
        this.colSpindle.Width = hasSpindle ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0);
    }

    /// <summary>
    /// Updates the view model
    /// </summary>
    /// <param name="feedPercentage">Feed percentage set by the view</param>
    private void SetJogFeedPercentageFromView(int feedPercentage)
    {
        // The slider value arrives already rounded to a whole percentage. For example, a drag to
        // 42.6 sends 43. If no view model is set, the call does nothing.
        ViewModel?.JogFeedInput.SetValue(feedPercentage);
    }

    /// <summary>
    /// Updates the view model
    /// </summary>
    /// <param name="increment">Increment value set by the view</param>
    private void SetJogIncrementFromView(double increment)
    {
        // The increment arrives already converted from the log scale and rounded to six decimals.
        // If no view model is set, the call does nothing.
        ViewModel?.JogIncrementInput.SetValue(increment);
    }
    #endregion
}
