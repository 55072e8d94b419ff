/*
 * Binds the probe configuration form to its view model while the view is active. The group header
 * shows the description, and each setting gets a title label plus an input control whose own view
 * model is that setting's UserInput. One button runs the command that assigns the settings. Every
 * binding here flows from the view model to the view, so edits travel through the nested input
 * view models rather than back through these bindings. Each binding is tied to the activation's
 * disposables, so it is released on deactivation and created again on the next activation.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui.WPF
{
    public partial class ProbeConfigView
    {
        /// <summary>
        /// InitializeComponent has to run first because it creates the named elements, such as
        /// grpProbeConfig and txtIndex, that the binding expressions below refer to.
        /// </summary>
        public ProbeConfigView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // The path vm.DescriptionVm.Value is watched as a chain, so the header follows
                // both a replaced DescriptionVm and a changed Value, as long as they raise change
                // notifications.
                this.OneWayBind(ViewModel, vm => vm.DescriptionVm.Value, view => view.grpProbeConfig.Header)
                    .DisposeWith(disposables);

                // props
                // index
                this.OneWayBind(ViewModel, vm => vm.IndexVm.Title, view => view.hdrIndex.Text)
                    .DisposeWith(disposables);
                // Setting UserInput as the ViewModel of txtIndex hands showing and editing the
                // value to the nested input control. Each setting below repeats this pattern of a
                // title label paired with an input.
                this.OneWayBind(ViewModel, vm => vm.IndexVm.UserInput, view => view.txtIndex.ViewModel)
                    .DisposeWith(disposables);
                
                // probe radius
                this.OneWayBind(ViewModel, vm => vm.ProbeRadiusGroupTitle, view => view.hdrProbeRadius.Text)
                    .DisposeWith(disposables);
                
                // x-
                this.OneWayBind(ViewModel, vm => vm.XMinusRadiusVm.Title, view => view.hdrXMinusRadius.Text)
                    .DisposeWith(disposables);
                
                // The radius settings are bound per direction: X and Y each have a minus and a
                // plus entry, while Z has only a minus entry.
                this.OneWayBind(ViewModel, vm => vm.XMinusRadiusVm.UserInput, view => view.txtXMinusRadius.ViewModel)
                    .DisposeWith(disposables);
                
                // x+
                this.OneWayBind(ViewModel, vm => vm.XPlusRadiusVm.Title, view => view.hdrXPlusRadius.Text)
                    .DisposeWith(disposables);
                
                this.OneWayBind(ViewModel, vm => vm.XPlusRadiusVm.UserInput, view => view.txtXPlusRadius.ViewModel)
                    .DisposeWith(disposables);
                
                // y-
                this.OneWayBind(ViewModel, vm => vm.YMinusRadiusVm.Title, view => view.hdrYMinusRadius.Text)
                    .DisposeWith(disposables);
                
                this.OneWayBind(ViewModel, vm => vm.YMinusRadiusVm.UserInput, view => view.txtYMinusRadius.ViewModel)
                    .DisposeWith(disposables);
                
                // y+
                this.OneWayBind(ViewModel, vm => vm.YPlusRadiusVm.Title, view => view.hdrYPlusRadius.Text)
                    .DisposeWith(disposables);
                
                this.OneWayBind(ViewModel, vm => vm.YPlusRadiusVm.UserInput, view => view.txtYPlusRadius.ViewModel)
                    .DisposeWith(disposables);
                
                // z-
                this.OneWayBind(ViewModel, vm => vm.ZMinusRadiusVm.Title, view => view.hdrZMinusRadius.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ZMinusRadiusVm.UserInput, view => view.txtZMinusRadius.ViewModel)
                    .DisposeWith(disposables);
                
                // diameter
                this.OneWayBind(ViewModel, vm => vm.DiameterVm.Title, view => view.hdrDiameter.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DiameterVm.UserInput, view => view.txtDiameter.ViewModel)
                    .DisposeWith(disposables);
                
                // high feed
                this.OneWayBind(ViewModel, vm => vm.HighFeedVm.Title, view => view.hdrHighFeed.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HighFeedVm.UserInput, view => view.txtHighFeed.ViewModel)
                    .DisposeWith(disposables);
                
                // low feed
                this.OneWayBind(ViewModel, vm => vm.LowFeedVm.Title, view => view.hdrLowFeed.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.LowFeedVm.UserInput, view => view.txtLowFeed.ViewModel)
                    .DisposeWith(disposables);
                
                //time out
                this.OneWayBind(ViewModel, vm => vm.RetryDwellTimeSecondsVm.Title, view => view.hdrTimeout.Text)
                    .DisposeWith(disposables);
                // The controls named for a timeout, hdrTimeout and txtTimeout, are fed by
                // RetryDwellTimeSecondsVm.
                this.OneWayBind(ViewModel, vm => vm.RetryDwellTimeSecondsVm.UserInput, view => view.txtTimeout.ViewModel)
                    .DisposeWith(disposables);
                
                // assign button
                this.OneWayBind(ViewModel, vm => vm.AssignSettingsTitle, view => view.btnAssignSettings.Content)
                    .DisposeWith(disposables);
                // BindCommand runs AssignSettings when the button is clicked and uses the
                // command's CanExecute to enable or disable the button. The button's label comes
                // from AssignSettingsTitle, bound just above.
                this.BindCommand(ViewModel, vm => vm.AssignSettings, view => view.btnAssignSettings)
                    .DisposeWith(disposables);
            });
        }
    }
}
