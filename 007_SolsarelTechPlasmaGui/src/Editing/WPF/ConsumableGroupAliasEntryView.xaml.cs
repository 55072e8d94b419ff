/*
 * Hosts a consumable group alias entry and passes each view model assigned to it straight on to
 * the embedded entryCgs control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using System.Windows.Controls.Primitives;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF
{
    public class ConsumableGroupAliasEntryViewBase : ReactiveUserControl<ConsumableGroupAliasEntryVm> { }

    /// <summary>
    /// Interaction logic for ConsumableGroupAliasEntryView.xaml
    /// </summary>
    public partial class ConsumableGroupAliasEntryView : ConsumableGroupAliasEntryViewBase
    {
        public ConsumableGroupAliasEntryView()
        {
            this.InitializeComponent();

            // This subscription is not tied to activation, so it keeps forwarding view model
            // changes for the control's whole life.
            this.WhenAnyValue(x => x.ViewModel).Subscribe(vm =>
            {
                this.entryCgs.ViewModel = vm;
            });
        }
    }
}
