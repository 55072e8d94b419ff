/*
 * Shows an IconCheckBoxVm. On activation it maps IsChecked to one of two circle icons and copies
 * Title into the text block, and both bindings are disposed on deactivation.
 */
using System.Reactive.Disposables;

using MahApps.Metro.IconPacks;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base that closes ReactiveUserControl over IconCheckBoxVm for the partial view
    /// class.
    /// </summary>
    public class IconCheckBoxViewBase : ReactiveUserControl<IconCheckBoxVm>
    { }

    /// <summary>
    /// A read-only check mark with a title: a filled circle when checked, an empty one when not.
    /// </summary>
    public partial class IconCheckBoxView : IconCheckBoxViewBase
    {
        public IconCheckBoxView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // The converter picks the filled circle for true and the outlined circle for
                // false.
                this.OneWayBind(ViewModel, vm => vm.IsChecked, view => view.imgChecked.Kind,
                                isChecked => isChecked ? PackIconMaterialKind.CheckboxBlankCircle
                                                       : PackIconMaterialKind.CheckboxBlankCircleOutline)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
