/*
 * A modal message window configured entirely from a DialogDescriptor. The constructor translates
 * the title and button captions. It then shows either a hosted view model or the translated
 * message with optional details, adds an optional icon, reveals the requested buttons and presets
 * the result to Cancel. btn_Click records Yes, No or Okay according to the button that was
 * clicked, then closes the window.
 */
using System;
using System.Windows;

using MahApps.Metro.IconPacks;

using Solsarel.Core.Dialog;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui.WPF.Dialog
{
    /// <summary>
    /// Interaktionslogik für DialogMessageView.xaml
    /// </summary>
    public partial class DialogMessageView : Window
    {
        /// <summary>
        /// Read by the caller after ShowDialog returns.
        /// </summary>
        public DialogResultStandard DialogResultMessage { get; private set; }

        public DialogMessageView(ITranslationProvider translator, DialogDescriptor descriptor)
        {
            InitializeComponent();
            // A window cannot be its own owner, so ownership by the main window is set only when
            // this window is not the main window.
            if (Application.Current.MainWindow != this)
            {
                Owner = Application.Current.MainWindow;
            }
            Title = translator.Translate(descriptor.Title);
            // A null caption falls back to an English key, which is then passed through the
            // translator.
            btnOk.Content = translator.Translate(descriptor.OkayText ?? "OK");
            btnYes.Content = translator.Translate(descriptor.YesText ?? "Yes");
            btnNo.Content = translator.Translate(descriptor.NoText ?? "No");
            btnCancel.Content = translator.Translate(descriptor.CancelText ?? "Cancel");

            // A descriptor view model takes precedence, and Message and Details are then not
            // shown.
            if (descriptor.ViewModel != null)
            {
                hostDialogVm.ViewModel = descriptor.ViewModel;
                hostDialogVm.Visibility = Visibility.Visible;
            }
            else
            {
                txtMessage.Text = translator.Translate(descriptor.Message);
                stackMsg.Visibility = Visibility.Visible;
                txtDetails.Text = translator.Translate(descriptor.Details);
                // Hidden rather than Collapsed, so the details area keeps its layout space when
                // empty.
                txtDetails.Visibility = !String.IsNullOrEmpty(descriptor.Details) ? Visibility.Visible : Visibility.Hidden;
            }

            PackIconMaterialKind kind;
            // IconKey must parse as a PackIconMaterialKind name; otherwise the icon is left as the
            // markup declares it.
            if (!String.IsNullOrEmpty(descriptor.IconKey) && Enum.TryParse<PackIconMaterialKind>(descriptor.IconKey, out kind))
            {
                iconMsg.Kind = kind;
                iconMsg.Visibility = Visibility.Visible;
            }

            // These flags only switch buttons on. A false flag leaves that button as the markup
            // declares it.
            if(descriptor.YesVisible) 
            {
                btnYes.Visibility = Visibility.Visible;
            }
            if (descriptor.NoVisible)
            {
                btnNo.Visibility = Visibility.Visible;
            }
            if (descriptor.OkayVisible)
            {
                btnOk.Visibility = Visibility.Visible;
            }
            if (descriptor.CancelVisible)
            {
                btnCancel.Visibility = Visibility.Visible;
            }

            // Cancel is the default, so closing the window any other way reports Cancel.
            DialogResultMessage = new DialogResultStandard(Solsarel.Core.Dialog.DialogResult.Cancel);
        }

        /// <summary>
        /// The cancel button matches no branch and keeps the preset Cancel result.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnYes)
            {
                DialogResultMessage = new DialogResultStandard(Solsarel.Core.Dialog.DialogResult.Yes);
            }
            else if (sender == btnNo)
            {
                DialogResultMessage = new DialogResultStandard(Solsarel.Core.Dialog.DialogResult.No);
            }
            else if (sender == btnOk)
            {
                DialogResultMessage = new DialogResultStandard(Solsarel.Core.Dialog.DialogResult.Okay);
            }

            Close();
        }
    }
}
