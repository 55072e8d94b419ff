/*
 * Hosts open documents as tabs. Once the view is activated, the view model's Documents fill the
 * tab control and the selected tab stays in sync with ActiveDocumentVm in both directions. A
 * mouse-up on a tab's close element runs the view model's CloseCommand.
 */
namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;

/// <summary>
/// Non-generic base that fixes the ReactiveUserControl type argument, so the partial view class can
/// derive from a plain type.
/// </summary>
public class MultiPlasmaTechEditorWorkspaceViewBase
: ReactiveUserControl<MultiPlasmaTechEditorWorkspaceVm>
{
}

/// <summary>
/// Interaction logic for MultiPlasmaTechEditorWorkspaceView.xaml
/// </summary>
public partial class MultiPlasmaTechEditorWorkspaceView
: MultiPlasmaTechEditorWorkspaceViewBase
{
    public MultiPlasmaTechEditorWorkspaceView()
    {
        this.InitializeComponent();

        this.WhenActivated(
            disposables => 
            {
                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.Documents,
                        view => view.tabCtrl.ItemsSource)
                    .DisposeWith( disposables );
                this.Bind(
                        this.ViewModel,
                        vm => vm.ActiveDocumentVm,
                        view => view.tabCtrl.SelectedItem)
                    .DisposeWith( disposables );
            });
    }


    private void TabClose_MouseUp(object sender, MouseButtonEventArgs e)
    {
        MultiPlasmaTechEditorWorkspaceVm? vm = this.ViewModel;
        if ( vm == null )
        {
            return;
        }

        // Execute returns an observable that runs the command only once it is subscribed to, so
        // this empty Subscribe is what triggers the close.
        vm.CloseCommand.Execute( Unit.Default ).Subscribe();
    }
}
