/*
 * Ties the move panel controls to its view model while the view is active. Work offset, mode,
 * targets and feed are bound two-way, and the command preview and validation message are shown
 * one-way. Two sections are shown or hidden from view-model flags, and the four buttons are bound
 * to the move commands. Keyboard focus on a text input locks keys in the view model and losing it
 * unlocks them, so the two handlers must stay paired.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Solsarel.Cnc.Machine.Offsets.Work;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF;

public partial class MachineMovePanelView : MachineMovePanelViewBase
{
    public MachineMovePanelView()
    {
        this.InitializeComponent();
        // Every binding and subscription is added to d, so it is disposed when the view
        // deactivates and rebuilt on the next activation; one left out of d would outlive the
        // view.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.AvailableWorkOffsets, view => view.cmbWorkOffsets.ItemsSource)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedWorkOffset, view => view.cmbWorkOffsets.SelectedItem).DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.MoveModes, view => view.cmbModes.ItemsSource).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedMode, view => view.cmbModes.SelectedItem).DisposeWith(d);
            
            this.Bind(ViewModel, vm => vm.Targets, view => view.txtTargets.Text).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.Feed, view => view.txtFeed.Text).DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.CommandPreview, view => view.txtPreview.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ValidationMessage, view => view.txtValidation.Text).DisposeWith(d);
            
            // The feed label and box appear only in feed mode and are collapsed otherwise, so they
            // take no layout space.
            this.WhenAnyValue(view => view.ViewModel.IsFeedMode)
                .Subscribe(isFeed =>
                {
                    lblFeed.Visibility = isFeed ? Visibility.Visible : Visibility.Collapsed;
                    txtFeed.Visibility = isFeed ? Visibility.Visible : Visibility.Collapsed;
                }).DisposeWith(d);

            // The command label and custom-command panel appear only while the view model reports
            // targets.
            this.WhenAnyValue(view => view.ViewModel.HasTargets)
                .Subscribe(hasTargets =>
                {
                    lblCommand.Visibility = hasTargets ? Visibility.Visible : Visibility.Collapsed;
                    pnlCustomCommand.Visibility = hasTargets ? Visibility.Visible : Visibility.Collapsed;
                }).DisposeWith(d);
            
            //Binding to the commands
            this.BindCommand(ViewModel, x => x.MoveCommand, x => x.btnMove)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, x => x.GoZeroCommand, x => x.btnGoZero)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, x => x.MoveToSelectedCommand, x => x.btnSelected)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, x => x.MoveToLastCommand, x => x.btnLast)
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// ViewModel may still be null here, and then the focus change does nothing.
    /// </summary>
    private void TextInput_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        ViewModel?.LockKeys();
    }

    private void TextInput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        ViewModel?.UnlockKeys();
    }
}
