/*
 * Shows an MDI command's text in an editable box. While the view is active, CommandText and the
 * box's Text are kept in sync in both directions.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Mdi.Gui.WPF
{
    public partial class MdiCommandView : MdiCommandViewBase
    {        
        public MdiCommandView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.Bind(ViewModel, vm => vm.CommandText, view => view.txtCommand.Text)
                    .DisposeWith(disposables);
            });
        }
    }
    public class MdiCommandViewBase : ReactiveUserControl<MdiCommandVm> { }
}
