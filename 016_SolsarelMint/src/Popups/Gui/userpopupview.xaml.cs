/*
 * Shows one popup message. On activation the title, text and hyperlink caption are bound one way
 * from UserPopupVm, while the hyperlink and icon are read once and set directly, so later view
 * model changes do not reach them. Clicking the hyperlink opens its address through the shell and
 * marks the navigation handled.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows.Navigation;
using System.Diagnostics;
using System;
using MahApps.Metro.IconPacks;
using System.Windows;

namespace Solsarel.Mint.Popups.Gui
{
    public class UserPopupViewBase : ReactiveUserControl<UserPopupVm> { }

    /// <summary>
    /// Interaction logic for UserPopupView.xaml
    /// </summary>
    public partial class UserPopupView : UserPopupViewBase
    {
        public UserPopupView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.MessageText, view => view.txtDetails.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MessageTitle, view => view.txtMessage.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HyperlinkMessage, view => view.txtHyperlinkMessage.Text).DisposeWith(disposables);
                // Null and empty both leave the hyperlink row hidden; a non-empty value that is
                // not an absolute URI makes the Uri constructor throw.
                if (!string.IsNullOrEmpty(ViewModel?.Hyperlink))
                {
                    this.hyperlinkUri.NavigateUri = new Uri(ViewModel.Hyperlink);
                    this.txtHyperlink.Text = ViewModel.Hyperlink;
                    this.txtHyperlinkParent.Visibility = System.Windows.Visibility.Visible;
                }
                if(!string.IsNullOrEmpty(ViewModel?.Icon))
                {
                    // The icon is shown only when the string names a PackIconMaterialKind member,
                    // such as "Information"; any other name leaves it hidden.
                    if (Enum.TryParse(ViewModel.Icon, out PackIconMaterialKind result))
                    {
                        this.iconMsg.Kind = result;
                        this.iconMsg.Visibility = System.Windows.Visibility.Visible;
                    }             
                }
            });
        }

        void hyperlinkUri_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
