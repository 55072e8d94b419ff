using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaction logic for CutSettingOverrideView.xaml
    /// </summary>
    public partial class CutSettingOverrideView : CutSettingOverrideViewBase
    {
        /// <summary>
        /// Binds nothing; its contents rely on bindings declared in the XAML.
        /// </summary>
        public CutSettingOverrideView()
        {
            InitializeComponent();

            // No bindings here, but activating the view activates its view model, which loads the
            // inputs from the selection and keeps CanApplyOverride current.
            this.WhenActivated(disposables => { });
        }

        /// <summary>
        /// The view model offers ApplyOverride as a method, not a command; the button's IsEnabled
        /// follows CanApplyOverride in the XAML.
        /// </summary>
        private void btnApplyOverride_Click(object sender, RoutedEventArgs e) { ViewModel?.ApplyOverride(); }
    }
}
